using System.Collections.Generic;
using CYTEREN.Localization;

namespace CYTEREN.Domain.Models.Phone
{
    /// <summary>
    /// Dialling data for one country. ToString returns only the localized country name.
    /// </summary>
    public class CountryInfo
    {
        internal CountryInfo(string countryCode, string internationalCallPrefix, string longDistanceCallPrefix, string countryName, string languageCode, HashSet<string> emergenyNumbers)
        {
            CountryCode = countryCode;
            InternationalCallPrefix = internationalCallPrefix;
            LongDistanceCallPrefix = longDistanceCallPrefix;
            // Plain string concatenation: prefix "00" and code "49" give "0049". A null or empty
            // prefix leaves only the country code.
            CountryCodeWithPrefix = internationalCallPrefix + countryCode;
            CountryName = countryName;
            LanguageCode = languageCode;
            // The set is stored as passed, not copied, so later changes by the caller show through
            // here.
            EmergencyNumbers = emergenyNumbers;
        }

        public string CountryCode { get; }

        /// <summary>
        /// Der internationale VorWAHL Code, z.B. "00" für Deutschland oder "011" für die USA
        /// </summary>
        public string InternationalCallPrefix { get; }

        /// <summary>
        /// Der nationale VorWAHL Code, z.B. "0" für Deutschland oder "1" für die USA
        /// </summary>
        public string LongDistanceCallPrefix { get; }

        /// <summary>
        /// Die internationale VorWAHL, wie sie von der Vermittlungsstelle erwartet wird, z.B. "0049" für Deutschland, "0044" für Großbritannien oder "001" für die USA
        /// </summary>
        public string CountryCodeWithPrefix { get; }

        /// <summary>
        /// Der Name des Landes, z.B. "Deutschland" oder "United Kingdom" (lokalisiert)
        /// </summary>
        public string CountryName { get; }

        /// <summary>
        /// The ISO 639-1 two-letter language code, e.g. "de", "en", "cs" or "pl"
        /// </summary>
        public string LanguageCode { get; }

        /// <summary>
        /// All known emergency numbers in this country.
        /// </summary>
        public HashSet<string> EmergencyNumbers { get; }

        public override string ToString()
        {
            return CountryName;
        }
    }
}
