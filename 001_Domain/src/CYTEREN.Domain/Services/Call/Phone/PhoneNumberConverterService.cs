using NLog;
using SolvaRia.Utils.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Utils;
using Splat;

namespace CYTEREN.Domain.Services.Call.Phone
{
    /// <summary>
    /// Acts both as the number converter and as an event receiver. Each instance registers itself
    /// with the event service during construction, so its dialing configuration follows the global
    /// line configuration and login events for as long as it stays registered.
    /// </summary>
    public class PhoneNumberConverterService : IPhoneNumberConverterService, IEventReceiver
    {
        /// <summary>
        /// Taken from the constructor argument or resolved through the Splat locator. When neither
        /// yields a service, no registration happens and the configuration stays at the constructor
        /// values.
        /// </summary>
        private readonly IEventService _eventService;
        /// <summary>
        /// Digits dialed ahead of an external number to reach the public network. It is set
        /// straight into this field during initialization and through the PublicAccessPrefix setter
        /// afterwards, and it is part of the combined prefix below.
        /// </summary>
        private string _publicAccessPrefix;

        /// <summary>
        /// International call prefix followed by the own country code; for Germany with "00" this
        /// is "0049". Both the CountryCode setter and the PublicAccessPrefix setter recompute it,
        /// and StripOwnCountryCodeIfConfigured compares numbers against it.
        /// </summary>
        private string _internationalCallPrefixWithCountryCode;
        /// <summary>
        /// Public access prefix placed in front of the value above; with access prefix "0" and
        /// Germany this is "00049". Used only when the number source is treated as already carrying
        /// the access prefix.
        /// </summary>
        private string _internationalCallPrefixWithCountryCodeAndPublicAccessPrefix;
        /// <summary>
        /// Backing field of CountryCode. The setter turns null into an empty string, so after
        /// initialization this field holds a string and never null.
        /// </summary>
        private string _countryCode;

        /// <summary>
        /// Country and area code last received from the global line configuration event. They apply
        /// only while no user-specific configuration is preferred.
        /// </summary>
        private string _globalCountryCode;
        private string _globalAreaCode;

        /// <summary>
        /// True only after a login lookup returned a primary external number with a non-empty
        /// national prefix. While it is true, ApplyCountryAndAreaCode uses the user codes instead
        /// of the global ones.
        /// </summary>
        private bool _preferUserPhoneNumberConfig;
        private string _userCountryCode;
        private string _userAreaCode;

        /// <summary>
        /// Matches any single non-digit character. It serves both as a "contains anything but
        /// digits" test (service-number entries, internal numbers, DTMF detection) and as a filter
        /// that keeps only digits.
        /// </summary>
        private static readonly Regex NotDigitsRegex = new Regex("[^0-9]");
        /// <summary>
        /// Removes everything except digits, '*' and '#'. Used when the source allows DTMF
        /// characters to stay in the cleaned number.
        /// </summary>
        private static readonly Regex NotDtmfDigits = new Regex("[^0-9\\*\\#]");
        /// <summary>
        /// First cleanup filter: besides digits, '*' and '#', it keeps '(' , ')' and '+' so that a
        /// later step can still recognise a canonical "+" and a bracketed trunk zero.
        /// </summary>
        private static readonly Regex NotDtmfBracketsPlusRegex = new Regex("[^0-9\\*\\#\\(\\)\\+]");
        /// <summary>
        /// Applied after the leading '+' has been removed. It also drops ')' but keeps '(' so that
        /// CanonicalObsoleteTrailingZeroRegex can still find a pattern like "49(0".
        /// </summary>
        private static readonly Regex NotDtmfOpenBrackets = new Regex("[^0-9\\*\\#\\(]");
        /// <summary>
        /// Matches every letter except lowercase 'a' and 'e', plus umlauts, 'ß', '€', '!' and '?'.
        /// Because the input is lowercased first, any letter other than 'a' or 'e' makes the number
        /// invalid.
        /// </summary>
        private static readonly Regex InvalidPhoneNumberCharsRegex = new Regex("[b-df-zA-ZäöüÄÖÜß€\\!\\?]");
        /// <summary>
        /// Matches a 't' or 'p' followed by at least one more character anywhere in the string.
        /// When it matches, the parser drops only the first character of the number.
        /// </summary>
        private static readonly Regex TapiControlChars = new Regex("[tp].+");
        /// <summary>
        /// Matches one of the listed country codes at the start, followed by an optional '(' and a
        /// zero. Replacing the match with the code alone turns "49(0211" or "490211" into "49211".
        /// </summary>
        private static readonly Regex CanonicalObsoleteTrailingZeroRegex = new Regex("^(31|32|33|41|43|44|46|49)\\(?0");
        /// <summary>
        /// Country codes whose long-distance prefix is empty. AddCountryInfo reads this set only
        /// for zones other than 1, 6 and 9, because those three zones always get an empty
        /// long-distance prefix.
        /// </summary>
        private static readonly HashSet<String> CountriesWithoutLongDistancePrefix = new HashSet<String>();

        /// <summary>
        /// Service numbers made only of digits; they are compared by exact string equality.
        /// </summary>
        private HashSet<string> _serviceNumbersSet;
        /// <summary>
        /// Service-number entries that contain any non-digit character, compiled as regular
        /// expressions. A number counts only if the first match covers the whole number.
        /// </summary>
        private List<Regex> _serviceNumbersRegExList;

        private readonly Logger Logger;

        /// <summary>
        /// Starts with an empty access prefix, an empty area code and country code "49". The real
        /// values arrive later through the configuration and login events.
        /// </summary>
        public PhoneNumberConverterService(bool hideOwnCountryCode, IEventService eventService = null,
            IRestUsersService restUsersService = null, IRestPhoneNumbersService restPhoneNumbersService = null,
            string agentName = null)
        {
            // The logger must exist before Initialize runs, because the CountryCode setter inside
            // it logs a warning when the code is not in the country table.
            Logger = NLogConfigurator.GetLogger4CurrentClass(agentName);
            // Explicit arguments take precedence over the Splat locator, which lets callers inject
            // substitute services while normal construction resolves the registered ones.
            _eventService = eventService ?? Locator.Current.GetService<IEventService>();
            _restUsersService = restUsersService ?? Locator.Current.GetService<IRestUsersService>();
            _restPhoneNumbersService =
                restPhoneNumbersService ?? Locator.Current.GetService<IRestPhoneNumbersService>();
            Initialize("", "", "49", hideOwnCountryCode);
        }

        /// <summary>
        /// Same wiring as the other constructor, but the caller supplies the access prefix, area
        /// code and country code, and hiding the own country code is off by default.
        /// </summary>
        public PhoneNumberConverterService(string publicAccessPrefix, string areaCode, string countryCode,
            bool hideOwnCountryCode = false, IEventService eventService = null, IRestUsersService restUsersService = null,
            IRestPhoneNumbersService restPhoneNumbersService = null, string agentName = null)
        {
            Logger = NLogConfigurator.GetLogger4CurrentClass(agentName);
            _eventService = eventService ?? Locator.Current.GetService<IEventService>();
            _restUsersService = restUsersService ?? Locator.Current.GetService<IRestUsersService>();
            _restPhoneNumbersService =
                restPhoneNumbersService ?? Locator.Current.GetService<IRestPhoneNumbersService>();
            Initialize(publicAccessPrefix, areaCode, countryCode, hideOwnCountryCode);
        }

        /// <summary>
        /// Shared setup for both constructors. It prepares the static country table, creates empty
        /// service-number and internal-range collections, applies the given codes, and finally
        /// subscribes to events.
        /// </summary>
        private void Initialize(string publicAccessPrefix, string areaCode, string countryCode, bool hideOwnCountryCode)
        {
            // Has to run before CountryCode is assigned, because that setter looks the code up in
            // the static dictionary that this call builds on first use.
            InitializeCountryInfos();

            _serviceNumbersSet = new HashSet<String>();
            _serviceNumbersRegExList = new List<Regex>();
            _internalNumberRangesNoPrefix = new List<InternalNumberRange>();
            _prefix2InternalNumberRangesDictionary = new MultiValueDictionary<string, InternalNumberRange>();
            _internalNumberRangePrefixes = new List<string>();
            // Written to the field rather than through the property. The combined prefixes are
            // computed right after, when the CountryCode setter concatenates this value.
            _publicAccessPrefix = publicAccessPrefix;
            AreaCode = areaCode;
            // Assigning through the setter also sets InternationalCallPrefix,
            // LongDistanceCallPrefix and the emergency set, and computes both combined prefixes.
            CountryCode = countryCode;
            HideOwnCountryCode = hideOwnCountryCode;
            // Registration comes last, so an event handled by OnEventReceived finds every
            // collection already created.
            _eventService?.Register(this);
        }

        /// <summary>
        /// Together with EventTypes, declares which notifications this receiver takes. Only the two
        /// types listed in EventTypes have a branch in OnEventReceived.
        /// </summary>
        public List<EventTypeFilter> EventTypeFilters { get; } = new List<EventTypeFilter>()
        {
            EventTypeFilter.OwnStateAndSettingsEvents,
            EventTypeFilter.ConnectionEvents
        };

        public List<EventType> EventTypes { get; } = new List<EventType>()
        {
            EventType.UciGlobalLineConfigurationEvent,
            EventType.RestConnectionStateEvent
        };

        /// <summary>
        /// Dispatches by event type and casts to the concrete event class. Event types without a
        /// case are ignored, and the method always returns a completed task.
        /// </summary>
        public Task OnEventReceived(EventBase eventBase)
        {
            switch (eventBase.EventType)
            {
                case EventType.UciGlobalLineConfigurationEvent:
                    HandleUciGlobalLineConfigurationEvent((UciGlobalLineConfigurationEvent) eventBase);
                    break;
                case EventType.RestConnectionStateEvent:
                    // The handler is async void, so the task returned here completes before the
                    // REST lookups finish; errors are logged inside the handler rather than passed
                    // to the caller.
                    HandleRestConnectionStateEvent((RestConnectionStateEvent) eventBase);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing. Country, area, access prefix, service numbers and ranges keep their values
        /// until the next configuration or login event overwrites them.
        /// </summary>
        public void CleanUpData(bool userChanged)
        {
        }

        /// <summary>
        /// Applies a complete global line configuration: country and area code, public access
        /// prefix, service numbers and internal number ranges. Service numbers and ranges are
        /// replaced, not merged.
        /// </summary>
        private void HandleUciGlobalLineConfigurationEvent(
            UciGlobalLineConfigurationEvent uciGlobalLineConfigurationEvent)
        {
            // The global codes are stored even when a user configuration is preferred, so they are
            // available again once that preference is dropped.
            _globalCountryCode = uciGlobalLineConfigurationEvent.CountryCode;
            _globalAreaCode = uciGlobalLineConfigurationEvent.AreaCode;
            // Chooses between user and global codes according to _preferUserPhoneNumberConfig, so
            // a global update leaves a user-specific country code in effect.
            ApplyCountryAndAreaCode();

            // Goes through the setter so that the combined access, international and country
            // prefix is rebuilt with the new access prefix.
            PublicAccessPrefix = uciGlobalLineConfigurationEvent.PublicAccessPrefix;

            SetServiceNumbers(uciGlobalLineConfigurationEvent.ServiceNumbers);

            // Ranges from earlier configurations are dropped first, and the maximum internal
            // number length restarts at zero before the new ranges raise it again.
            ClearInternalNumberRanges();
            foreach (var uciNumberRange in uciGlobalLineConfigurationEvent.UciNumberRanges)
            {
                // The public overload validates each range and may add it twice: once with its
                // prefix and, for non-federation ranges with a prefix, once without it.
                AddInternalNumberRange(uciNumberRange.Prefix, uciNumberRange.FirstNumber,
                    uciNumberRange.LastNumber, uciNumberRange.IsFederation);
            }
        }

        /// <summary>
        /// Runs only for the logged-in state and derives the country and area code from the user's
        /// primary external number. Any exception in the REST calls is logged and leaves the
        /// previous codes in place.
        /// </summary>
        private async void HandleRestConnectionStateEvent(RestConnectionStateEvent uciConnectionStateEvent)
        {
            if (uciConnectionStateEvent.ConnectionState !=
                RestConnectionState.RestConnectionStateLoggedIn) return;
            try
            {
                // A missing REST service, a missing user or a user without id ends the handler
                // without changing the current codes.
                if (_restUsersService == null) return;
                var ownUser = await _restUsersService.GetOwnUserAsync();
                var userId = ownUser?.Id;
                if (!userId.HasValue) return;
                if (_restPhoneNumbersService == null) return;
                var phoneNumberConfig = await _restPhoneNumbersService.GetPhoneNumberConfigAsync(userId.Value);
                // Without a primary external number, the handler switches back to the global
                // codes, but only if user codes were active; otherwise nothing changes.
                if (phoneNumberConfig?.PrimaryExternalNumberId == null)
                {
                    if (_preferUserPhoneNumberConfig)
                    {
                        _preferUserPhoneNumberConfig = false;
                        ApplyCountryAndAreaCode();
                    }

                    return;
                }

                var primaryExternNumber =
                    await _restPhoneNumbersService.GetPhoneNumber(phoneNumberConfig.PrimaryExternalNumberId.Value);
                // NationalPrefix becomes the country code and LocalPrefix the area code. If the
                // number lookup returns null, both become null.
                _userCountryCode = primaryExternNumber?.NationalPrefix;
                _userAreaCode = primaryExternNumber?.LocalPrefix;
                // A user configuration is preferred only with a non-empty country code. If it is
                // empty, ApplyCountryAndAreaCode falls back to the global codes even though the
                // user values were stored.
                _preferUserPhoneNumberConfig = !string.IsNullOrEmpty(_userCountryCode);
                ApplyCountryAndAreaCode();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Sets CountryCode first, so that the prefixes and emergency numbers come from the country
        /// table, and then the area code. Both values come from the same source, user or global,
        /// never one from each.
        /// </summary>
        private void ApplyCountryAndAreaCode()
        {
            string newCountryCode;
            string newAreaCode;
            if (_preferUserPhoneNumberConfig)
            {
                newCountryCode = _userCountryCode;
                newAreaCode = _userAreaCode;
                Logger.Info($"Use country code {newCountryCode} and area code {newAreaCode} from primary external number.");
            }
            else
            {
                newCountryCode = _globalCountryCode;
                newAreaCode = _globalAreaCode;
                Logger.Info($"Use country code {newCountryCode} and area code {newAreaCode} from global line configuration.");
            }

            CountryCode = newCountryCode;
            AreaCode = newAreaCode;
        }

        // Zifferfolge, die vor aussenliegenden Rufnummern einzufügen ist,
        // um in das interne Festnetz zu gelangen (z.B. 0)
        // der Wert wird über die GlobalLineConfiguration mit uciGlobalLineConfigurationEvent geliefert
        // die Funktion wird intern über die Funktion HandleUciGlobalLineConfigurationEvent aufgerufen
        public string PublicAccessPrefix
        {
            get => _publicAccessPrefix;
            // Every change recomputes the combined prefix from the new access prefix and the
            // current international prefix and country code; for example "0" plus "0049" gives
            // "00049".
            set
            {
                _publicAccessPrefix = value;
                _internationalCallPrefixWithCountryCodeAndPublicAccessPrefix =
                    _publicAccessPrefix + _internationalCallPrefixWithCountryCode;
            }
        }

        //Ortsvorwahl (die Orts- bzw. Knotenvorwahl wird für das Festnetz benötigt)
        public string AreaCode { get; set; }

        //Internationale Vorwahl des Landes, in dem sich der Client befindet
        public string InternationalCallPrefix { get; set; }

        //Fernvorwahl (alphanummerische Zeichenkette), die beim Anschluss des Customers als Ortsnetzkennzahl (z.B. in Deutschland 0 für das Festnetz) der internationale Anruf (0049) hinterlegt ist
        public string LongDistanceCallPrefix { get; set; }

        //Gibt an, ob vor aussenliegendenRufnummern die im Telefon konfigurierte automatische Landesvorwahl (wie sie bei Anwahl im Ortsbereich angehängt wird) ignoriert werden soll ("+" oder "00" bzw konfigurierte internationale Vorwahl gefolgt vo landesvorwahl)
        public bool HideOwnCountryCode { get; set; }

        /// <summary>
        /// Setting a country code loads its prefixes and emergency numbers from the static table
        /// and rebuilds both combined prefixes. Codes not in the table fall back to "00" as the
        /// international prefix.
        /// </summary>
        public string CountryCode
        {
            get => _countryCode;
            set
            {
                // Reads the previous value before overwriting it. The info log below is written
                // only when an earlier non-empty code is being replaced, which skips the first
                // assignment during construction.
                var isCountryCodeEmpty = string.IsNullOrEmpty(_countryCode);
                // "" wird als default country code verwendet da wir als Client nicht wissen wo bzw. in welchem Kundennetz wir sind
                _countryCode = value ?? string.Empty;

                // Lookup by the plain code, such as "49" or "1". A null or unknown code, including
                // the empty default, leaves countryInfo null and leads to the fallback branch.
                _countryInfosByCountryCode.TryGetValue(_countryCode, out CountryInfo countryInfo);

                if (countryInfo != null)
                {
                    InternationalCallPrefix = countryInfo.InternationalCallPrefix;
                    LongDistanceCallPrefix = countryInfo.LongDistanceCallPrefix;
                    // _defaultEmergencyNumbers is static, so this assignment changes the emergency
                    // set that IsEmergencyNumber uses for every instance of the class.
                    _defaultEmergencyNumbers = countryInfo.EmergencyNumbers;

                    if (!isCountryCodeEmpty)
                    {
                        Logger.Info($"Country code: {_countryCode}. International call prefix: {InternationalCallPrefix}. Long distance call prefix: {LongDistanceCallPrefix}.");
                    }
                }
                else
                {
                    // In the fallback only the international prefix is set. LongDistanceCallPrefix
                    // and the emergency numbers keep whatever values the previous country left.
                    InternationalCallPrefix = "00";
                    Logger.Warn($"Fallback: Country code: {_countryCode}. International call prefix: {InternationalCallPrefix}. Long distance call prefix: {LongDistanceCallPrefix}.");
                }

                // Worked example: Germany gives "00" + "49" = "0049", and with access prefix "0"
                // the second field becomes "00049".
                _internationalCallPrefixWithCountryCode = InternationalCallPrefix + _countryCode;
                _internationalCallPrefixWithCountryCodeAndPublicAccessPrefix =
                    _publicAccessPrefix + _internationalCallPrefixWithCountryCode;
            }
        }

        /// <summary>
        /// Sorts each entry by content: anything with a non-digit character is treated as a regex
        /// pattern, and pure digit strings go into the exact-match set. The list passed in must not
        /// be null.
        /// </summary>
        public void SetServiceNumbers(List<string> serviceNumbers)
        {
            var serviceNumbersSet = new HashSet<String>();
            var serviceNumbersRegExList = new List<Regex>();
            foreach (var serviceNumber in serviceNumbers)
            {
                if (NotDigitsRegex.IsMatch(serviceNumber))
                {
                    // The entry is compiled as given, with no anchors added. IsServiceNumber
                    // compensates by requiring the first match to be as long as the whole number.
                    serviceNumbersRegExList.Add(new Regex(serviceNumber));
                }
                else
                {
                    serviceNumbersSet.Add(serviceNumber);
                }
            }

            // Both collections are built in locals and assigned at the end, so the previous
            // service numbers are replaced completely rather than extended.
            _serviceNumbersRegExList = serviceNumbersRegExList;
            _serviceNumbersSet = serviceNumbersSet;
        }

        /// <summary>
        /// True for an emergency number of the current country, an exact digit entry, or a regex
        /// whose first match spans the whole input. Example: with the pattern "11[0-9]", "116"
        /// matches, while for "116117" the first match "116" is shorter than the input, so the
        /// number is not a service number.
        /// </summary>
        public bool IsServiceNumber(string number)
        {
            return IsEmergencyNumber(number) || _serviceNumbersSet.Contains(number) ||
                   _serviceNumbersRegExList.Select(serviceNumberRegEx => serviceNumberRegEx.Match(number))
                       .Any(match => match.Length == number.Length);
        }

        /// <summary>
        /// Static, so it checks against whichever emergency set was loaded last: the built-in
        /// default of "110", "112" and "911" until a known country code has been set.
        /// </summary>
        public static bool IsEmergencyNumber(string number)
        {
            return _defaultEmergencyNumbers.Contains(number);
        }

        /// <summary>
        /// Discards everything in front of the first '+', then removes a "00" written directly
        /// after it. Example: "x+0043123" becomes "+0043123" and then "+43123". Numbers without '+'
        /// are left alone.
        /// </summary>
        public static void CleanBadCanonicalPrefix(ref string phoneNumber)
        {
            var plusIndex = phoneNumber.IndexOf('+');
            if (plusIndex == -1)
            {
                return;
            }

            if (plusIndex != 0)
            {
                phoneNumber = phoneNumber.Substring(plusIndex);
            }

            if (!phoneNumber.StartsWith("+00")) return;
            phoneNumber = phoneNumber.Remove(1, 2);
        }

        /// <summary>
        /// Operates on a number without the leading '+'. Example: "49(0211" becomes "49211" and
        /// "330123" becomes "33123"; other country codes are not changed.
        /// </summary>
        public static void CleanCountryCodeWithObsoleteTrailingZero(ref string phoneNumber)
        {
            if (!CanonicalObsoleteTrailingZeroRegex.IsMatch(phoneNumber)) return;
            phoneNumber = CanonicalObsoleteTrailingZeroRegex.Replace(phoneNumber, "$1");
        }

        /// <summary>
        /// Ranges without a prefix, compared by numeric value and digit count against the whole
        /// number.
        /// </summary>
        private List<InternalNumberRange> _internalNumberRangesNoPrefix;
        /// <summary>
        /// Ranges keyed by their prefix. A prefix can hold several ranges, and lookups return them
        /// as a set.
        /// </summary>
        private MultiValueDictionary<string, InternalNumberRange> _prefix2InternalNumberRangesDictionary;
        /// <summary>
        /// Distinct prefixes in insertion order. IsInternalNumber goes through this list and
        /// compares each prefix with the start of the number.
        /// </summary>
        private List<string> _internalNumberRangePrefixes;
        /// <summary>
        /// Length of the longest internal number, prefix included, over all registered ranges.
        /// Longer numbers are rejected early, and with no ranges registered it stays zero, so no
        /// number counts as internal.
        /// </summary>
        private int _maxInternalNumberLengthIncludingPrefix;

        /// <summary>
        /// Empties all three collections and resets the maximum length, so afterwards every number
        /// tests as not internal until ranges are added again.
        /// </summary>
        public void ClearInternalNumberRanges()
        {
            _internalNumberRangesNoPrefix.Clear();
            _prefix2InternalNumberRangesDictionary.Clear();
            _internalNumberRangePrefixes.Clear();
            _maxInternalNumberLengthIncludingPrefix = 0;
        }

        /// <summary>
        /// Accepts a range given as strings. Example: prefix "9", first "100", last "199" (not
        /// federation) registers "9" plus three digits and also the bare 100–199, and raises the
        /// maximum length to four.
        /// </summary>
        public void AddInternalNumberRange(string prefix, string firstNumber, string lastNumber, bool isFederation = false)
        {
            // Silently skips ranges whose first number has more digits than the last, empty
            // bounds, and bounds starting with '0'. No error is reported.
            if (firstNumber.Length > lastNumber.Length)
            {
                return;
            }

            if (firstNumber.Length == 0)
            {
                return;
            }

            if (lastNumber.Length == 0)
            {
                return;
            }

            if (firstNumber[0] == '0')
            {
                return;
            }

            if (lastNumber[0] == '0')
            {
                return;
            }


            // Bounds that do not fit in Int32, such as numbers with eleven digits or more, are
            // skipped the same way as malformed ones.
            if (!Int32.TryParse(firstNumber, out var start)) return;

            if (!Int32.TryParse(lastNumber, out var end)) return;

            AddInternalNumberRange(prefix, start, end, lastNumber.Length, isFederation);
            // Non-federation ranges with a prefix are also registered without the prefix, so
            // internal numbers match whether or not the prefix is dialed. Federation ranges match
            // only with their prefix.
            if (!isFederation && !string.IsNullOrEmpty(prefix))
            {
                AddInternalNumberRange(string.Empty, start, end, lastNumber.Length, false);
            }
        }

        /// <summary>
        /// Uses the constructor without a prefix when the prefix is null or empty, so such ranges
        /// end up in the unprefixed list.
        /// </summary>
        private void AddInternalNumberRange(string prefix, int rangeStart, int rangeEnd, int countDigits,
            bool isFederation)
        {
            AddInternalNumberRange(!string.IsNullOrEmpty(prefix)
                ? new InternalNumberRange(prefix, rangeStart, rangeEnd, countDigits, isFederation)
                : new InternalNumberRange(rangeStart, rangeEnd, countDigits, isFederation));
        }

        /// <summary>
        /// Files the range by whether it has a prefix and updates the maximum internal number
        /// length. For prefixed ranges the prefix length counts toward that maximum.
        /// </summary>
        private void AddInternalNumberRange(InternalNumberRange numberRange)
        {
            if (!string.IsNullOrEmpty(numberRange.Prefix))
            {
                _prefix2InternalNumberRangesDictionary.Add(numberRange.Prefix, numberRange);
                // The prefix list stays free of duplicates while the dictionary holds every range,
                // so each prefix is tested only once during lookup.
                if (!_internalNumberRangePrefixes.Contains(numberRange.Prefix))
                {
                    _internalNumberRangePrefixes.Add(numberRange.Prefix);
                }

                if ((numberRange.DigitsWithoutPrefix + numberRange.Prefix.Length) >
                    _maxInternalNumberLengthIncludingPrefix)
                {
                    _maxInternalNumberLengthIncludingPrefix =
                        numberRange.DigitsWithoutPrefix + numberRange.Prefix.Length;
                }
            }
            else
            {
                _internalNumberRangesNoPrefix.Add(numberRange);
                if (numberRange.DigitsWithoutPrefix > _maxInternalNumberLengthIncludingPrefix)
                {
                    _maxInternalNumberLengthIncludingPrefix = numberRange.DigitsWithoutPrefix;
                }
            }
        }

        // Testet, ob eine Rufnummer nur aus Zahlen besteht.
        // Dies wird verwendet, um im IsInternalNumber festzustellen, ob es sich um
        // eine Zahl oder um eine Festnetznummer-Alias handelt, so lange wir auch dort
        // noch davon ausgehen, das eine Festnetznummer immer nur aus Zahlen bestehen kann.
        // Man beachte, das dies nicht unser Konvention entspricht, zu wissen, ob
        // es sich um eine Roh- oder einen internetzinternen Wert handelt.
        public bool IsInternalNumber(String number, bool considerServiceNumber)
        {
            // Null or empty input is never internal.
            if (string.IsNullOrEmpty(number))
            {
                return false;
            }

            // Any non-digit character, including '*' and '#', rules out an internal number, so
            // DTMF codes are classified elsewhere.
            if (NotDigitsRegex.IsMatch(number))
            {
                return false;
            }

            var digitsCount = number.Length;
            // Quick rejection based on the maximum computed while adding ranges; for example, with
            // 3-digit ranges and a one-digit prefix, every number longer than four digits is
            // external.
            if (digitsCount > _maxInternalNumberLengthIncludingPrefix)
            {
                return false;
            }

            // Service and emergency numbers can be excluded here, so that "110" or "112" is not
            // treated as an extension that happens to fall inside a range.
            if (considerServiceNumber && IsServiceNumber(number))
            {
                return false;
            }

            // For each prefix the number starts with, the rest of the number is parsed and
            // compared with the bounds of that prefix's ranges. The first hit returns true; a rest
            // that is empty or too long to parse skips that prefix.
            foreach (var prefix in _internalNumberRangePrefixes)
            {
                if (!number.StartsWith(prefix)) continue;
                if (!_prefix2InternalNumberRangesDictionary.TryGetValue(prefix,
                    out HashSet<InternalNumberRange> numberRanges)) continue;
                if (!Int32.TryParse(number.Substring(prefix.Length), out var rangeValue)) continue;
                foreach (var numberRange in numberRanges)
                {
                    if (rangeValue >= numberRange.RangeStart && rangeValue <= numberRange.RangeEnd)
                    {
                        return true;
                    }
                }
            }

            // Numbers too long for Int32 cannot belong to any unprefixed range.
            if (!Int32.TryParse(number, out var numberValue))
            {
                return false;
            }
            
            // An unprefixed range matches when the number has no more digits than the range and
            // its value lies within the bounds. Example: for 100–199 with three digits, "150"
            // matches, while "0150" fails because it has four digits.
            foreach (var numberRange in _internalNumberRangesNoPrefix)
            {
                if (digitsCount <= numberRange.DigitsWithoutPrefix
                    && numberValue >= numberRange.RangeStart
                    && numberValue <= numberRange.RangeEnd)
                {
                    return true;
                }
            }

            return false;
        }

        // Testet, ob eine Rufnummer nur aus Zahlen besteht und
        //  in einem der internen Festnetzrufnummernbereiche liegt.
        internal bool IsInternalNumber(String number)
        {
            // Always excludes service numbers; the public overload lets the caller choose.
            return !string.IsNullOrEmpty(number) && IsInternalNumber(number, true);
        }

        // Es gibt einen Fall, in dem der Nutzer ein Präfix schreiben muss,
        // um das Festnetz ansprechen zu können.
        // Dies wird von unserem Java StarBar auch bei
        // eingehenden Anrufen, Anrufliste und Adressbuch genauso so gehandhabt.
        // Z.B. kann es bei Telekom ohne Amtsholung für das Festnetz
        // sein, das man einen Telekompräfix schreiben muss, um diese
        // für Emergencyanrufe untersagten Anlagenzugänge zu umgehen und z.B.
        // die  Anschlüsse des Kunden in das eigene Netz hinein zum Kunden hin zu ermöglichen.
        private bool ExternalNumberContainsPublicAccessPrefix(PhoneNumberSource numberSource)
        {
            // Without a configured access prefix there is nothing to strip, so every source counts
            // as not carrying one.
            if (string.IsNullOrEmpty(_publicAccessPrefix))
            {
                return false;
            }

            // Only caller IDs and enum values not listed in this switch are treated as already
            // carrying the access prefix. All listed sources, including call lists, TAPI and
            // address books, return false.
            switch (numberSource)
            {
                case PhoneNumberSource.IsUciCallList:
                case PhoneNumberSource.IsFromTapi:
                case PhoneNumberSource.IsFromOffice:
                case PhoneNumberSource.IsFromAddressbook:
                case PhoneNumberSource.IsFromCRM:
                case PhoneNumberSource.IsFromUnknownSource:
                case PhoneNumberSource.None:
                case PhoneNumberSource.NONE:
                case PhoneNumberSource.Unknown:
                case PhoneNumberSource.AddressBook:
                case PhoneNumberSource.AddressBookSearch:
                case PhoneNumberSource.Contact:
                case PhoneNumberSource.ContactList:
                case PhoneNumberSource.OneHubPhoneBook:
                case PhoneNumberSource.Journal:
                case PhoneNumberSource.ReturnCall:
                case PhoneNumberSource.Call:
                case PhoneNumberSource.Peer:
                case PhoneNumberSource.User:
                case PhoneNumberSource.Internal:
                    return false;
                case PhoneNumberSource.IsUciCallerId:
                default:
                    return true;
            }
        }

        // Fallunterscheidung, welches Format die Rufnummer hat
        private ParsedNumberFormat ParsePhoneNumber(string phoneNumber, PhoneNumberSource phoneNumberSource,
            out string cleanPhoneNumber, out string lineSelectionOrPrivateCallPrefix)
        {
            // Returns the detected format and also outputs the cleaned number and any leading
            // line-selection or private-call codes it cut off. The first rule that applies wins:
            // empty, service number, function key, invalid, asterisk code, canonical, then
            // prefix-based classification.
            var format = ParsedNumberFormat.IsEmpty;

            cleanPhoneNumber = string.Empty;
            lineSelectionOrPrivateCallPrefix = string.Empty;
            // Decided once from the source. A "sip:" input resets it to false, because SIP URIs
            // never contain the public access prefix.
            var externalContainsPublicAccessPrefix = ExternalNumberContainsPublicAccessPrefix(phoneNumberSource);
            // True for every source except the unknown and none variants. When true, '*' and '#'
            // survive cleanup; unknown sources are reduced to plain digits.
            var removeInvalidDigits = phoneNumberSource is not (PhoneNumberSource.IsFromUnknownSource or PhoneNumberSource.None
                or PhoneNumberSource.NONE or PhoneNumberSource.Unknown);

            if (!string.IsNullOrEmpty(phoneNumber))
            {
                // Lowercasing first lets the checks for "sip:", the function-key letters and the
                // TAPI markers work regardless of case, and lets the invalid-letter pattern skip
                // uppercase cases.
                cleanPhoneNumber = phoneNumber.ToLower();

                //remove leading sip:
                //e.g. sip:+4930123456@pbx.example -> +4930123456
                if (cleanPhoneNumber.StartsWith("sip:"))
                {
                    externalContainsPublicAccessPrefix = false;
                    cleanPhoneNumber = cleanPhoneNumber.Substring(4);
                    var atIndex = cleanPhoneNumber.IndexOf("@", StringComparison.InvariantCultureIgnoreCase);
                    if (atIndex != -1)
                    {
                        cleanPhoneNumber = cleanPhoneNumber.Substring(0, atIndex);
                    }
                }

                if (!string.IsNullOrEmpty(cleanPhoneNumber))
                {
                    // The first service check runs on the raw string, so "110" or an exact
                    // configured entry is recognised before any cleanup changes it.
                    if (IsServiceNumber(cleanPhoneNumber))
                    {
                        Logger.Debug("Detected service number " + cleanPhoneNumber);
                        format = ParsedNumberFormat.IsServiceNumber;
                    }
                    else
                    {
                        // True for "a" or "e" followed only by digits, because only then does
                        // removing all non-digits give the same result as dropping the first
                        // character. For example "a123" qualifies and "a12b" does not.
                        if ((cleanPhoneNumber.StartsWith("a") || cleanPhoneNumber.StartsWith("e")) &&
                            cleanPhoneNumber.Substring(1) == NotDigitsRegex.Replace(cleanPhoneNumber, string.Empty))
                        {
                            //Function key or directory entry
                            format = ParsedNumberFormat.IsFunctionKeyId;
                        }
                        else
                        {
                            //Trim - Space at beginning and end of the text
                            //like for number +49(211)1234567 with a document seldom specified space
                            cleanPhoneNumber = cleanPhoneNumber.Trim();
                            if (!string.IsNullOrEmpty(cleanPhoneNumber))
                            {
                                // If already a StarTapi number then remove
                                if (TapiControlChars.IsMatch(cleanPhoneNumber))
                                {
                                    // Example: "t0211123" becomes "0211123". Only one character is
                                    // removed, wherever the marker was found.
                                    cleanPhoneNumber = cleanPhoneNumber.Substring(1);
                                }

                                //Check for a really invalid phone number
                                if (InvalidPhoneNumberCharsRegex.IsMatch(cleanPhoneNumber))
                                {
                                    // Any letter except 'a' and 'e', umlauts, 'ß', '€', '!' or '?'
                                    // ends parsing here; CleanAndFixDialString then returns an
                                    // empty string.
                                    format = ParsedNumberFormat.IsInvalidNumber;
                                }
                                // Asterisk dial code exception list for fixed internet numbers
                                else if (cleanPhoneNumber.IndexOfAny(new[] { '*', '#', ',' }) != -1 &&
                                         !cleanPhoneNumber.StartsWith("**") &&
                                         !cleanPhoneNumber.StartsWith("*2"))
                                {
                                    // Strings containing '*', '#' or ',' are passed through as
                                    // codes unless they start with "**" or "*2", which the
                                    // line-selection loop below handles instead.
                                    format = ParsedNumberFormat.IsAsteriskCode;
                                }
                                else
                                {
                                    //Special signs (not DTMF) '(' and  ')' and '+'  and ' ' the normal space are deleted.
                                    // In StartBar only there are also removed: '-' und '/'.
                                    // In Outlook it removes additionally: '[' and ']' and '{' and '}'
                                    // and means this still not in DTMF: A..Z, a..z,€,!,?,äöüÄÖÜß
                                    // and not DTMF special characters: * and #
                                    cleanPhoneNumber = NotDtmfBracketsPlusRegex.Replace(cleanPhoneNumber, string.Empty);
                                    // A string made only of spaces, dashes, slashes or similar
                                    // separators is empty after filtering and is reported as
                                    // invalid.
                                    if (string.IsNullOrEmpty(cleanPhoneNumber))
                                    {
                                        format = ParsedNumberFormat.IsInvalidNumber;
                                    }
                                    else
                                    {
                                        //Cut off all leading '**..*' number calling part in cleanMe
                                        //and save it as " lineSelectionOrPrivateCallPrefix"
                                        // e.g. "**1*" is prefix for "CYTEREN-Line1"
                                        bool changed;
                                        // Strips line-selection codes repeatedly from the front.
                                        // Example: "**1***2*0211" gives the prefix "**1***2*" and
                                        // the number "0211"; "*20211" gives the prefix "*2" and
                                        // the number "0211".
                                        do
                                        {
                                            changed = false;

                                            //e.g **1*
                                            if (cleanPhoneNumber.StartsWith("**") &&
                                                cleanPhoneNumber.Length >= 4 &&
                                                cleanPhoneNumber[2] >= '0' &&
                                                cleanPhoneNumber[2] <= '9' &&
                                                cleanPhoneNumber[3] == '*')
                                            {
                                                lineSelectionOrPrivateCallPrefix += cleanPhoneNumber.Substring(0, 4);
                                                cleanPhoneNumber = cleanPhoneNumber.Substring(4);
                                                changed = true;
                                            }
                                            // e.g *2*, *2
                                            else if (cleanPhoneNumber.StartsWith("*2"))
                                            {
                                                lineSelectionOrPrivateCallPrefix += cleanPhoneNumber.Substring(0, 2);
                                                cleanPhoneNumber = cleanPhoneNumber.Substring(2);
                                                changed = true;
                                            }
                                        } while (changed);

                                        // Second service check after the prefixes are gone, so
                                        // "**1*110" is still recognised as a service number with
                                        // "**1*" kept as its prefix.
                                        if (IsServiceNumber(cleanPhoneNumber))
                                        {
                                            Logger.Debug("Detected service number " + cleanPhoneNumber);
                                            format = ParsedNumberFormat.IsServiceNumber;
                                        }
                                        else
                                        {
                                            // correct unuseable austrian formats
                                            CleanBadCanonicalPrefix(ref cleanPhoneNumber);

                                            //Check for canonical number e.g. +49.(211)-1234-057
                                            //or a simple telephone number e.g.(211) 123 45 67, Hot area code (0875) must be kept and corrected later
                                            if (cleanPhoneNumber.StartsWith("+"))
                                            {
                                                //remove 1. '+'
                                                cleanPhoneNumber = cleanPhoneNumber.Substring(1);
                                                // Once the format is canonical it no longer counts
                                                // as empty, so the access-prefix and long-distance
                                                // classification below is skipped for this number.
                                                format = ParsedNumberFormat.IsCanonicalNumber;
                                                // Example: "+49(0)211-123" is "49(0)211123" after
                                                // the first filter and "49(0211123" here; the
                                                // trailing-zero step then gives "49211123".
                                                cleanPhoneNumber = NotDtmfOpenBrackets.Replace(cleanPhoneNumber, string.Empty);

                                                //Correct country code with obsolete trailing zero 
                                                CleanCountryCodeWithObsoleteTrailingZero(ref cleanPhoneNumber);
                                            }

                                            // This filter also removes the '(' left over from the
                                            // canonical step, so the canonical number ends up with
                                            // digits only, plus '*' or '#' where allowed.
                                            if (removeInvalidDigits)
                                            {
                                                //Special signs that are not unconditionally removed,
                                                //but only invalid with the functionality for TAPI to emulate CTI.
                                                //Still removed in Outlook: '.' and '-' and '/'
                                                cleanPhoneNumber = NotDtmfDigits.Replace(cleanPhoneNumber, string.Empty);
                                            }
                                            else
                                            {
                                                //only: letters/special characters and DTMF characters
                                                //are invalid (not 'a'..'z', 'A'..'Z', '!', '?', '€', 'ä','ö','ü',  'Ä','Ö','Ü', 'ß', '&', '-', '.', '/', ' ', '_')
                                                cleanPhoneNumber = NotDigitsRegex.Replace(cleanPhoneNumber, string.Empty);
                                            }

                                            // Only numbers that were not classified yet reach this
                                            // block, meaning they are neither service,
                                            // function-key, invalid, asterisk nor canonical. They
                                            // start as Unknown and are then refined by their
                                            // prefixes.
                                            if (format == ParsedNumberFormat.IsEmpty)
                                            {
                                                format = ParsedNumberFormat.IsUnknown;
                                                // Order matters in both branches: internal ranges
                                                // are tested before any prefix, so an extension that
                                                // begins with the same digits as a prefix stays
                                                // internal.
                                                if (externalContainsPublicAccessPrefix)
                                                {
                                                    // One character after the access prefix is dropped
                                                    // for this check; with prefix "0", "0110" becomes
                                                    // "110" and is reported as a service number.
                                                    if (cleanPhoneNumber.StartsWith(_publicAccessPrefix) &&
                                                        IsServiceNumber(cleanPhoneNumber.Substring(1)))
                                                    {
                                                        cleanPhoneNumber = cleanPhoneNumber.Substring(1);
                                                        Logger.Debug("Detected service number " + cleanPhoneNumber);
                                                        format = ParsedNumberFormat.IsServiceNumber;
                                                    }
                                                    else if (IsInternalNumber(cleanPhoneNumber, false))
                                                    {
                                                        format = ParsedNumberFormat.IsInternalNumber;
                                                    }
                                                    else if (cleanPhoneNumber.StartsWith(_publicAccessPrefix +
                                                                                         InternationalCallPrefix))
                                                    {
                                                        // Example with access prefix "0" and international
                                                        // prefix "00": "000441234" is international, and
                                                        // after removing the three prefix digits the cleaned
                                                        // number is "441234".
                                                        format = ParsedNumberFormat.IsInternationalNumber;
                                                        cleanPhoneNumber = cleanPhoneNumber.Substring(
                                                            _publicAccessPrefix.Length +
                                                            InternationalCallPrefix.Length);
                                                        //Correct country code with obsolete trailing zero 
                                                        CleanCountryCodeWithObsoleteTrailingZero(ref cleanPhoneNumber);
                                                    }
                                                    else if (cleanPhoneNumber.StartsWith(_publicAccessPrefix +
                                                                                         LongDistanceCallPrefix))
                                                    {
                                                        // With access prefix "0" and long-distance prefix
                                                        // "0", "00211123" is national with "211123" left.
                                                        // When the long-distance prefix is empty this test
                                                        // equals the access-prefix test, so such numbers are
                                                        // national rather than Msn.
                                                        format = ParsedNumberFormat.IsNationalNumber;
                                                        cleanPhoneNumber = cleanPhoneNumber.Substring(
                                                            _publicAccessPrefix.Length + (LongDistanceCallPrefix?.Length ?? 0));
                                                    }
                                                    else if (cleanPhoneNumber.StartsWith(_publicAccessPrefix))
                                                    {
                                                        // Access prefix alone means a local number inside
                                                        // the own area: "0123" with prefix "0" gives "123",
                                                        // which the callers complete with country and area
                                                        // code.
                                                        format = ParsedNumberFormat.IsMsn;
                                                        cleanPhoneNumber =
                                                            cleanPhoneNumber.Substring(_publicAccessPrefix.Length);
                                                    }
                                                    else if (NotDigitsRegex.IsMatch(cleanPhoneNumber))
                                                    {
                                                        format = ParsedNumberFormat.IsDtmfCode;
                                                    }
                                                    else
                                                    {
                                                        format = ParsedNumberFormat.IsMsn;
                                                    }
                                                }
                                                else
                                                {
                                                    // Without an access prefix, the number is tested
                                                    // against internal ranges, the international prefix,
                                                    // non-digit characters and the long-distance prefix,
                                                    // in that order.
                                                    if (IsInternalNumber(cleanPhoneNumber, false))
                                                    {
                                                        format = ParsedNumberFormat.IsInternalNumber;
                                                    }
                                                    else if (cleanPhoneNumber.StartsWith(InternationalCallPrefix))
                                                    {
                                                        format = ParsedNumberFormat.IsInternationalNumber;
                                                        cleanPhoneNumber =
                                                            cleanPhoneNumber.Substring(InternationalCallPrefix.Length);
                                                        //Correct country code with obsolete trailing zero 
                                                        CleanCountryCodeWithObsoleteTrailingZero(ref cleanPhoneNumber);
                                                    }
                                                    else if (NotDigitsRegex.IsMatch(cleanPhoneNumber))
                                                    {
                                                        format = ParsedNumberFormat.IsDtmfCode;
                                                    }
                                                    else if (string.IsNullOrEmpty(LongDistanceCallPrefix) ||
                                                             cleanPhoneNumber.StartsWith(LongDistanceCallPrefix))
                                                    {
                                                        // An empty long-distance prefix makes every
                                                        // remaining digit string national. For country "1",
                                                        // "2125551234" becomes national and normalizes to
                                                        // "+12125551234"; for Germany, "01711234567" becomes
                                                        // national with "1711234567" left.
                                                        format = ParsedNumberFormat.IsNationalNumber;
                                                        cleanPhoneNumber = cleanPhoneNumber.Substring(
                                                            LongDistanceCallPrefix?.Length ?? 0);
                                                    }
                                                    else
                                                    {
                                                        format = ParsedNumberFormat.IsMsn;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return format;
        }

        /// <summary>
        /// Produces a string for dialing, keeping any line-selection prefix in front. Example with
        /// Germany: "**1*0171 1234567" gives "**1*+491711234567". Invalid or empty input gives an
        /// empty string.
        /// </summary>
        public string CleanAndFixDialString(string phoneNumber, PhoneNumberSource phoneNumberSource = PhoneNumberSource.IsUserInput)
        {
            var numberFormat = ParsePhoneNumber(phoneNumber, phoneNumberSource,
                out var cleanPhoneNumber, out var lineSelectionOrPrivateCallPrefix);

            switch (numberFormat)
            {
                case ParsedNumberFormat.IsInvalidNumber:
                case ParsedNumberFormat.IsEmpty:
                    return string.Empty;
                case ParsedNumberFormat.IsMsn:
                    // Local numbers are completed with the country and area codes: "123" with area
                    // "211" becomes "+49211123".
                    return lineSelectionOrPrivateCallPrefix + "+" + _countryCode + AreaCode + cleanPhoneNumber;
                case ParsedNumberFormat.IsNationalNumber:
                    return lineSelectionOrPrivateCallPrefix + "+" + _countryCode + cleanPhoneNumber;
                case ParsedNumberFormat.IsCanonicalNumber:
                case ParsedNumberFormat.IsInternationalNumber:
                    return lineSelectionOrPrivateCallPrefix + "+" + cleanPhoneNumber;
                case ParsedNumberFormat.IsServiceNumber:
                case ParsedNumberFormat.IsUnknown:
                case ParsedNumberFormat.IsDtmfCode:
                case ParsedNumberFormat.IsInternalNumber:
                    return lineSelectionOrPrivateCallPrefix + cleanPhoneNumber;
                default:
                    // Function keys and asterisk codes end up here and are returned as cleaned.
                    // The line-selection prefix is empty for them anyway, because the prefix loop
                    // never ran.
                    return cleanPhoneNumber;
            }
        }

        /// <summary>
        /// Everything except empty and invalid input is valid, including asterisk codes, function
        /// keys, DTMF strings and Unknown.
        /// </summary>
        public bool IsValidPhoneNumber(string phoneNumber, PhoneNumberSource phoneNumberSource) =>
            ParsePhoneNumber(phoneNumber, phoneNumberSource, out _, out _) is not (ParsedNumberFormat.IsEmpty or ParsedNumberFormat.IsInvalidNumber);

        // Liefert eingegebene Rufnummer in reiner Form ohne Sonderzeichen und evt. mit korrekt angepasster Haupt-und Ortsvorwahl
        /*
        Rückgabewerte: Ausgabezahl, die zu der eingegebenen Zahl passt:
        +49211123 Eingabe     -> +49211123    (Kanonische Internationale Deutsche Rufnummer) 
        00491211235678 Eingabe-> +491211235678
        0171-1234567 Eingabe  -> +491711234567
        */
        public string NormalizeNumber(string phoneNumber, PhoneNumberSource phoneNumberSource)
        {
            // Like CleanAndFixDialString but without the line-selection prefix. Service numbers
            // return early; empty input gives an empty string; DTMF, internal, Unknown,
            // function-key and asterisk results are returned as cleaned.
            var numberFormat = ParsePhoneNumber(phoneNumber, phoneNumberSource,
                out var cleanPhoneNumber, out var lineSelectionOrPrivateCallPrefix);

            switch (numberFormat)
            {
                case ParsedNumberFormat.IsServiceNumber:
                    return cleanPhoneNumber;
                case ParsedNumberFormat.IsEmpty:
                    cleanPhoneNumber = String.Empty;
                    break;
                case ParsedNumberFormat.IsMsn:
                    cleanPhoneNumber = "+" + _countryCode + AreaCode + cleanPhoneNumber;
                    break;
                case ParsedNumberFormat.IsNationalNumber:
                    cleanPhoneNumber = "+" + _countryCode + cleanPhoneNumber;
                    break;
                case ParsedNumberFormat.IsCanonicalNumber:
                case ParsedNumberFormat.IsInternationalNumber:
                    cleanPhoneNumber = "+" + cleanPhoneNumber;
                    break;
                case ParsedNumberFormat.IsUnknown:
                    break;
                case ParsedNumberFormat.IsDtmfCode:
                case ParsedNumberFormat.IsInternalNumber:
                    break;
            }

            return cleanPhoneNumber;
        }

        /*
        Returns 3 representations of the number:

        numberWithoutPublicAccessPrefix  the number as dialed without public access prefix
        numberWithoutOwnCountryCode      the number without the own country code
        canonicalNumber                  the number in canonical form (+...)
        */
        public void ConvertPhoneNumber(string phoneNumber, PhoneNumberSource phoneNumberSource,
            out string numberWithoutPublicAccessPrefix, out string numberWithoutOwnCountryCode,
            out string canonicalNumber)
        {
            // Fills all three outputs from one parse. Line-selection prefixes are discarded.
            // Formats without a case, such as DTMF, internal, function key and asterisk codes,
            // give the cleaned number in all three outputs.
            var format = ParsePhoneNumber(phoneNumber, phoneNumberSource, out var cleanNumber,
                out _);

            switch (format)
            {
                case ParsedNumberFormat.IsCanonicalNumber:
                case ParsedNumberFormat.IsInternationalNumber:
                    numberWithoutPublicAccessPrefix = InternationalCallPrefix + cleanNumber;
                    // Decides whether the number belongs to the own country. Example with Germany:
                    // "49211123" gives "0049211123", "0211123" and "+49211123", while "441234"
                    // keeps "00441234" for both dial forms.
                    if (cleanNumber.StartsWith(_countryCode))
                    {
                        numberWithoutOwnCountryCode = LongDistanceCallPrefix + cleanNumber.Substring(_countryCode.Length);
                    }
                    else
                    {
                        numberWithoutOwnCountryCode = InternationalCallPrefix + cleanNumber;
                    }

                    canonicalNumber = '+' + cleanNumber;
                    break;
                // Example: "1711234567" gives "01711234567" twice and "+491711234567".
                case ParsedNumberFormat.IsNationalNumber:
                    numberWithoutPublicAccessPrefix = LongDistanceCallPrefix + cleanNumber;
                    numberWithoutOwnCountryCode = LongDistanceCallPrefix + cleanNumber;
                    canonicalNumber = '+' + _countryCode + cleanNumber;
                    break;
                // Example with area "211": "123" gives "123" as dialed, "0211123" without country
                // code and "+49211123" in canonical form.
                case ParsedNumberFormat.IsMsn:
                    numberWithoutPublicAccessPrefix = cleanNumber;
                    numberWithoutOwnCountryCode = LongDistanceCallPrefix + AreaCode + cleanNumber;
                    canonicalNumber = '+' + _countryCode + AreaCode + cleanNumber;
                    break;
                case ParsedNumberFormat.IsServiceNumber:
                    numberWithoutPublicAccessPrefix = cleanNumber;
                    numberWithoutOwnCountryCode = cleanNumber;
                    canonicalNumber = cleanNumber;
                    break;
                // The default label sits before the explicit cases but shares their body, so every
                // format without its own case ends here.
                default:
                case ParsedNumberFormat.IsEmpty:
                case ParsedNumberFormat.IsUnknown:
                    numberWithoutPublicAccessPrefix = cleanNumber;
                    numberWithoutOwnCountryCode = cleanNumber;
                    canonicalNumber = cleanNumber;
                    break;
            }
        }

        /// <summary>
        /// Returns one representation chosen by phoneNumberFormat. Values other than Canonical,
        /// International and National throw, but only for the canonical, international, national
        /// and Msn formats; all other formats return the cleaned number unchanged.
        /// </summary>
        public string ConvertPhoneNumber(string phoneNumber, PhoneNumberSource phoneNumberSource, PhoneNumberFormat phoneNumberFormat)
        {
            var format = ParsePhoneNumber(phoneNumber, phoneNumberSource, out var cleanNumber,
                out _);

            switch (format)
            {
                case ParsedNumberFormat.IsCanonicalNumber:
                case ParsedNumberFormat.IsInternationalNumber:
                    switch (phoneNumberFormat)
                    {
                        case PhoneNumberFormat.Canonical:
                            return "+" + cleanNumber;
                        case PhoneNumberFormat.International:
                            return InternationalCallPrefix + cleanNumber;
                        case PhoneNumberFormat.National:
                            // For a number in the own country the country code is replaced by the
                            // long-distance prefix: with Germany, "49211123" gives "0211123", and
                            // foreign numbers keep their international form.
                            return cleanNumber.StartsWith(_countryCode)
                                ? LongDistanceCallPrefix + cleanNumber.Substring(_countryCode.Length)
                                : InternationalCallPrefix + cleanNumber;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(phoneNumberFormat), phoneNumberFormat, null);
                    }
                case ParsedNumberFormat.IsNationalNumber:
                    switch (phoneNumberFormat)
                    {
                        case PhoneNumberFormat.Canonical:
                            return "+" + _countryCode + cleanNumber;
                        case PhoneNumberFormat.International:
                            // Example: national "1711234567" in Germany gives "00491711234567".
                            return InternationalCallPrefix + _countryCode + cleanNumber;
                        case PhoneNumberFormat.National:
                            return LongDistanceCallPrefix + cleanNumber;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(phoneNumberFormat), phoneNumberFormat, null);
                    }
                case ParsedNumberFormat.IsMsn:
                    switch (phoneNumberFormat)
                    {
                        case PhoneNumberFormat.Canonical:
                            return "+" + _countryCode + AreaCode + cleanNumber;
                        case PhoneNumberFormat.International:
                            return InternationalCallPrefix + _countryCode + AreaCode + cleanNumber;
                        case PhoneNumberFormat.National:
                            return LongDistanceCallPrefix + AreaCode + cleanNumber;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(phoneNumberFormat), phoneNumberFormat, null);
                    }
                case ParsedNumberFormat.IsEmpty:
                case ParsedNumberFormat.IsFunctionKeyId:
                case ParsedNumberFormat.IsDtmfCode:
                case ParsedNumberFormat.IsInternalNumber:
                case ParsedNumberFormat.IsServiceNumber:
                case ParsedNumberFormat.IsUnknown:
                default:
                    return cleanNumber;
            }
        }

        // Removes the Own Country Code if needed
        public string StripOwnCountryCodeIfConfigured(string phoneNumber, PhoneNumberSource phoneNumberSource)
        {
            // Turns a number dialed in international form to the own country into its national
            // form, and only when HideOwnCountryCode is enabled. Numbers that do not start with
            // the matching prefix are returned unchanged.
            if (!HideOwnCountryCode)
            {
                return phoneNumber;
            }

            // For sources that carry the access prefix, it is kept in front. Example with access
            // prefix "0" and Germany: "00049211123" becomes "00211123".
            if (ExternalNumberContainsPublicAccessPrefix(phoneNumberSource))
            {
                if (!phoneNumber.StartsWith(_internationalCallPrefixWithCountryCodeAndPublicAccessPrefix))
                {
                    return phoneNumber;
                }

                // external numbers must not be stripped to internal ones for call scripting
                return _publicAccessPrefix + LongDistanceCallPrefix +
                       phoneNumber.Substring(_internationalCallPrefixWithCountryCodeAndPublicAccessPrefix.Length);
            }

            // Without an access prefix: "0049211123" becomes "0211123". For countries with an
            // empty long-distance prefix, only the digits after the country code remain.
            if (!phoneNumber.StartsWith(_internationalCallPrefixWithCountryCode))
            {
                return phoneNumber;
            }

            // external numbers must not be stripped to internal ones for call scripting
            return LongDistanceCallPrefix + phoneNumber.Substring(_internationalCallPrefixWithCountryCode.Length);
        }

        // Fills all internal lists of supported Countries and Country codes
        private static void InitializeCountryInfos()
        {
            // Wenn 'countryInfos' nicht null ist, dann wurden die Daten erfolgreich importiert
            if (_countryInfos != null)
            {
                return;
            }

            // Country-independent default emergency numbers, used by IsEmergencyNumber until a
            // CountryCode assignment finds its country in the table.
            _defaultEmergencyNumbers = new HashSet<String> { "110", "112", "911" };

            // The following collections and the set of countries without a long-distance prefix
            // are static and filled only on the first call, because the null check above returns
            // early from then on.
            _countryInfosByCountryCode = new Dictionary<string, CountryInfo>();
            _countryInfos = new List<CountryInfo>();
            _supportedCountryCodes = new List<String>();

            // Must be complete before the first AddCountryInfo call, because that method reads
            // this set to choose the long-distance prefix.
            CountriesWithoutLongDistancePrefix.Add("376"); //Andorra++
            CountriesWithoutLongDistancePrefix.Add("244");
            CountriesWithoutLongDistancePrefix.Add("297"); //Aruba
            CountriesWithoutLongDistancePrefix.Add("973"); //Bahrain
            CountriesWithoutLongDistancePrefix.Add("501"); //Belize
            CountriesWithoutLongDistancePrefix.Add("229");
            CountriesWithoutLongDistancePrefix.Add("975"); //Bhutan
            CountriesWithoutLongDistancePrefix.Add("267");
            CountriesWithoutLongDistancePrefix.Add("226");
            CountriesWithoutLongDistancePrefix.Add("673"); //Brunei

            CountriesWithoutLongDistancePrefix.Add("257");
            CountriesWithoutLongDistancePrefix.Add("237");
            CountriesWithoutLongDistancePrefix.Add("238");
            CountriesWithoutLongDistancePrefix.Add("236");
            CountriesWithoutLongDistancePrefix.Add("235");
            CountriesWithoutLongDistancePrefix.Add("269");
            CountriesWithoutLongDistancePrefix.Add("242");
            CountriesWithoutLongDistancePrefix.Add("682");
            CountriesWithoutLongDistancePrefix.Add("506");
            CountriesWithoutLongDistancePrefix.Add("357");

            CountriesWithoutLongDistancePrefix.Add("420");
            CountriesWithoutLongDistancePrefix.Add("45");
            CountriesWithoutLongDistancePrefix.Add("246");
            CountriesWithoutLongDistancePrefix.Add("253");
            CountriesWithoutLongDistancePrefix.Add("670"); //East Timor
            CountriesWithoutLongDistancePrefix.Add("503"); //El Salvador
            CountriesWithoutLongDistancePrefix.Add("240");
            CountriesWithoutLongDistancePrefix.Add("372");
            CountriesWithoutLongDistancePrefix.Add("500");
            CountriesWithoutLongDistancePrefix.Add("298");

            CountriesWithoutLongDistancePrefix.Add("679");
            CountriesWithoutLongDistancePrefix.Add("689");
            CountriesWithoutLongDistancePrefix.Add("241");
            CountriesWithoutLongDistancePrefix.Add("220");
            CountriesWithoutLongDistancePrefix.Add("350");
            CountriesWithoutLongDistancePrefix.Add("30");
            CountriesWithoutLongDistancePrefix.Add("299");
            CountriesWithoutLongDistancePrefix.Add("502"); //Guatemala
            CountriesWithoutLongDistancePrefix.Add("224");
            CountriesWithoutLongDistancePrefix.Add("245");

            CountriesWithoutLongDistancePrefix.Add("592");
            CountriesWithoutLongDistancePrefix.Add("509");
            CountriesWithoutLongDistancePrefix.Add("504");
            CountriesWithoutLongDistancePrefix.Add("852");
            CountriesWithoutLongDistancePrefix.Add("354");
            CountriesWithoutLongDistancePrefix.Add("870");
            CountriesWithoutLongDistancePrefix.Add("964"); //Iraq
            CountriesWithoutLongDistancePrefix.Add("39");
            CountriesWithoutLongDistancePrefix.Add("225");
            CountriesWithoutLongDistancePrefix.Add("686");

            CountriesWithoutLongDistancePrefix.Add("965"); //Kuwait
            CountriesWithoutLongDistancePrefix.Add("371");
            CountriesWithoutLongDistancePrefix.Add("266");
            CountriesWithoutLongDistancePrefix.Add("231");
            CountriesWithoutLongDistancePrefix.Add("423");
            CountriesWithoutLongDistancePrefix.Add("352");
            CountriesWithoutLongDistancePrefix.Add("853");
            CountriesWithoutLongDistancePrefix.Add("265");
            CountriesWithoutLongDistancePrefix.Add("960"); //Maldives

            CountriesWithoutLongDistancePrefix.Add("223");
            CountriesWithoutLongDistancePrefix.Add("356");
            CountriesWithoutLongDistancePrefix.Add("222");
            CountriesWithoutLongDistancePrefix.Add("230");
            CountriesWithoutLongDistancePrefix.Add("377");
            CountriesWithoutLongDistancePrefix.Add("258");
            CountriesWithoutLongDistancePrefix.Add("674");
            CountriesWithoutLongDistancePrefix.Add("687");
            CountriesWithoutLongDistancePrefix.Add("505");
            CountriesWithoutLongDistancePrefix.Add("227");

            CountriesWithoutLongDistancePrefix.Add("683");
            CountriesWithoutLongDistancePrefix.Add("6723");
            CountriesWithoutLongDistancePrefix.Add("850");
            CountriesWithoutLongDistancePrefix.Add("47");
            CountriesWithoutLongDistancePrefix.Add("968"); //Oman

            CountriesWithoutLongDistancePrefix.Add("680"); //Palau
            CountriesWithoutLongDistancePrefix.Add("507"); //Panama
            CountriesWithoutLongDistancePrefix.Add("675");
            CountriesWithoutLongDistancePrefix.Add("48");
            CountriesWithoutLongDistancePrefix.Add("351");
            CountriesWithoutLongDistancePrefix.Add("974"); //Qatar

            CountriesWithoutLongDistancePrefix.Add("250");
            CountriesWithoutLongDistancePrefix.Add("290");
            CountriesWithoutLongDistancePrefix.Add("508");
            CountriesWithoutLongDistancePrefix.Add("685");
            CountriesWithoutLongDistancePrefix.Add("378");
            CountriesWithoutLongDistancePrefix.Add("239");
            CountriesWithoutLongDistancePrefix.Add("221");
            CountriesWithoutLongDistancePrefix.Add("248");
            CountriesWithoutLongDistancePrefix.Add("65");
            CountriesWithoutLongDistancePrefix.Add("677");

            CountriesWithoutLongDistancePrefix.Add("252");
            CountriesWithoutLongDistancePrefix.Add("211");
            CountriesWithoutLongDistancePrefix.Add("34");
            CountriesWithoutLongDistancePrefix.Add("268");
            CountriesWithoutLongDistancePrefix.Add("88216");
            CountriesWithoutLongDistancePrefix.Add("228");
            CountriesWithoutLongDistancePrefix.Add("690");
            CountriesWithoutLongDistancePrefix.Add("676");
            CountriesWithoutLongDistancePrefix.Add("216");
            CountriesWithoutLongDistancePrefix.Add("688");

            CountriesWithoutLongDistancePrefix.Add("678");
            CountriesWithoutLongDistancePrefix.Add("379");
            CountriesWithoutLongDistancePrefix.Add("681");


            // Im Folgenden alle von Java WebClient unterstützten Landescodes
            //Country-Name, Language-Lode, Count-Code, Regionalzone
            AddCountryInfo("Afghanistan", "AF", "93", 9);
            AddCountryInfo("Albania", "AL", "355", 3);
            AddCountryInfo("Algeria", "DZ", "213", 2);
            AddCountryInfo("American Samoa", "AS", "684", 6);
            AddCountryInfo("Andorra", "AD", "376", 3); // "376" / zusätzlich Präfix streichen - Andorra
            AddCountryInfo("Angola", "AO", "244", 2); // "244" / zusätzlich Präfix streichen - 
            // Zone 1 entries written as "1-xxx" are stored under the plain key "1" in
            // AddCountryInfo, so every one of them shares the lookup entry "1".
            AddCountryInfo("Anguilla", "AI", "1-264", 1); //"1-264" / Nordamerika: USA, Kanada, Karibik  
            AddCountryInfo("Antarctica", "AQ", "672", 6);
            AddCountryInfo("Antigua and Barbuda", "AG", "1-268", 1); //"1-268" / Nordamerika: USA, Kanada, Karibik  
            AddCountryInfo("Argentina", "AR", "54", 5);
            AddCountryInfo("Armenia", "AM", "374", 3);
            AddCountryInfo("Aruba", "AW", "297", 2); // "297" / zusätzlich Präfix streichen - 
            // Australia, Christmas Island and Cocos Islands all end up under key "61"; the
            // dictionary keeps the last one added, and all three have the same prefixes and
            // emergency numbers.
            AddCountryInfo("Australia", "AU", "61", 6);
            AddCountryInfo("Austria", "AT", "43", 4);
            AddCountryInfo("Azerbaijan", "AZ", "994", 9);

            AddCountryInfo("Bahamas", "BS", "1-242", 1); //"1-242" / Nordamerika: USA, Kanada, Karibik  
            AddCountryInfo("Bahrain", "BH", "973", 9); // "973" / zusätzlich Präfix streichen - Bahrain
            AddCountryInfo("Bangladesh", "BD", "880", 8);
            AddCountryInfo("Barbados", "BB", "1-246", 1); //"1-246" / Nordamerika: USA, Kanada, Karibik 
            AddCountryInfo("Belarus", "BY", "375", 3);
            AddCountryInfo("Belgium", "BE", "32", 3);
            AddCountryInfo("Belize", "BZ", "501", 5); // "501" / zusätzlich Präfix streichen - Belize
            AddCountryInfo("Benin", "BJ", "229", 2); // "229" / zusätzlich Präfix streichen - 
            AddCountryInfo("Bermuda", "BM", "1-441", 1); //"1-441" / Nordamerika: USA, Kanada, Karibik
            AddCountryInfo("Bhutan", "BT", "975", 9); // "975" / zusätzlich Präfix streichen - Bhutan

            AddCountryInfo("Bolivia", "BO", "591", 5);
            AddCountryInfo("Bosnia and Herzegowina", "BA", "387", 3);
            AddCountryInfo("Botswana", "BW", "267", 2); // "267" / zusätzlich Präfix streichen - 
            AddCountryInfo("Brazil", "BR", "55", 5);
            AddCountryInfo("British Indian Ocean Territory", "IO", "1-284", 1);
            AddCountryInfo("Brunei Darussalam", "BN", "673", 6); // "673" / zusätzlich Präfix streichen - Brunei
            AddCountryInfo("Bulgaria", "BG", "359", 3);
            AddCountryInfo("Burkina Faso", "BF", "226", 2); // "226" / zusätzlich Präfix streichen - 
            AddCountryInfo("Burundi", "BI", "257", 2); // "257" / zusätzlich Präfix streichen - 

            AddCountryInfo("Cambodia", "KH", "855", 8);
            AddCountryInfo("Cameroon", "CM", "237", 2); // "237" / zusätzlich Präfix streichen - 
            // Canada and the USA share key "1". After this list runs, the lookup for "1" returns
            // the USA entry, which is added last; its prefixes ("011", empty long-distance) and
            // emergency number "911" are the same for every zone 1 entry.
            AddCountryInfo("Canada", "CA", "1", 1); //"1" / Nordamerika: USA, Kanada, Karibik                                                              
            AddCountryInfo("Cape Verde", "CV", "238", 2); // "238" / zusätzlich Präfix streichen -                                                      
            AddCountryInfo("Cayman Islands", "KY", "1-345", 1); //"1-345" / Nordamerika: USA, Kanada, Karibik 
            AddCountryInfo("Central African Republic", "CF", "236", 2); // "236" / zusätzlich Präfix streichen - 
            AddCountryInfo("Chad", "TD", "235", 2); // "235" / zusätzlich Präfix streichen - 
            AddCountryInfo("Chile", "CL", "56", 5);
            AddCountryInfo("China", "CN", "86", 8);
            AddCountryInfo("Christmas Island", "CX", "61-89164", 6);

            AddCountryInfo("Cocos Islands", "CC", "61-89162", 6);
            AddCountryInfo("Colombia", "CO", "57", 5);
            AddCountryInfo("Comoros", "KM", "269", 2); // "269" / zusätzlich Präfix streichen - Comoros
            AddCountryInfo("Congo", "CG", "242", 2); // "242" / zusätzlich Präfix streichen - 
            AddCountryInfo("Cook Islands", "CK", "682", 6); // "682" / zusätzlich Präfix streichen - 
            AddCountryInfo("Costa Rica", "CR", "506", 5); //"506" / zusätzlich Präfix streichen - Costa Rika
            AddCountryInfo("Cote D'Ivoire", "CI", "225", 2);
            AddCountryInfo("Croatia", "HR", "385", 3);
            AddCountryInfo("Cuba", "CU", "53", 5);
            AddCountryInfo("Cyprus", "CY", "357", 3); // "357" / zusätzlich Präfix streichen - Zypern
            AddCountryInfo("CzechRepublic", "CZ", "420", 4);

            AddCountryInfo("Denmark", "DK", "45", 4);
            AddCountryInfo("Djibouti", "DJ", "253", 2); // "253" / zusätzlich Präfix streichen - 
            AddCountryInfo("Dominica", "DM", "1-767", 1);
            AddCountryInfo("Dominican Republic", "DO", "1-809", 1); //"1-809" / Nordamerika: USA, Kanada, Karibik  
            AddCountryInfo("East Timor", "TP", "670", 6);
            AddCountryInfo("Ecuador", "EC", "593", 5);
            AddCountryInfo("Egypt", "EG", "20", 2);
            AddCountryInfo("El Salvador", "SV", "503", 5);
            AddCountryInfo("Equatorial Guinea", "GQ", "240", 2);
            AddCountryInfo("Eritrea", "ER", "291", 2);

            AddCountryInfo("Spain", "ES", "34", 3);
            AddCountryInfo("Estonia", "EE", "372", 3);
            AddCountryInfo("Ethiopia", "ET", "251", 2);
            AddCountryInfo("Falkland Islands", "FK", "500", 5);
            AddCountryInfo("Faroe Islands", "FO", "298", 2); // "298" / zusätzlich Präfix streichen - 
            AddCountryInfo("Fiji", "FJ", "679", 6); // "679" / zusätzlich Präfix streichen - 
            AddCountryInfo("Finland", "FI", "358", 3);
            AddCountryInfo("France", "FR", "33", 3);
            AddCountryInfo("French Guiana", "GF", "594", 5);
            AddCountryInfo("French Polynesia", "PF", "689", 6); //"689" / zusätzlich Präfix streichen - French Polynesia

            AddCountryInfo("Gabon", "GA", "241", 2); // "241" / zusätzlich Präfix streichen - 
            AddCountryInfo("Gambia", "GM", "220", 2); // "220" / zusätzlich Präfix streichen - 
            AddCountryInfo("Georgia", "GE", "995", 9);
            AddCountryInfo("Germany", "DE", "49", 4);
            AddCountryInfo("Ghana", "GH", "233", 2);
            AddCountryInfo("Gibraltar", "GI", "350", 3);
            AddCountryInfo("Greece", "GR", "30", 3);
            AddCountryInfo("Greenland", "GL", "299", 2); // "299" / zusätzlich Präfix streichen - Greenland
            AddCountryInfo("Grenada", "GD", "1-473", 1);
            AddCountryInfo("Guadeloupe", "GP", "590", 5);

            AddCountryInfo("Guam", "GU", "1-671", 1);
            AddCountryInfo("Guatemala", "GT", "502", 5); // "502" / zusätzlich Präfix streichen - Guatemala
            AddCountryInfo("Guinea", "GN", "224", 2); // "224" / zusätzlich Präfix streichen - 
            AddCountryInfo("Guinea-Bissau", "GW", "245", 2); // "245" / zusätzlich Präfix streichen - 
            AddCountryInfo("Guyana", "GY", "592", 5); // "592" / zusätzlich Präfix streichen - 
            AddCountryInfo("Haiti", "HT", "509", 5); // "509" / zusätzlich Präfix streichen - 
            AddCountryInfo("Honduras", "HN", "504", 5); // "504" / zusätzlich Präfix streichen - 
            AddCountryInfo("HongKong", "HK", "852", 8);
            AddCountryInfo("Hungary", "HU", "36", 3);
            AddCountryInfo("Iceland", "IS", "354", 3); // "354" / zusätzlich Präfix streichen - 

            AddCountryInfo("India", "IN", "91", 9);
            AddCountryInfo("Indonesia", "ID", "62", 6);
            AddCountryInfo("Iran", "IR", "98", 9);
            AddCountryInfo("Iraq", "IQ", "964", 9); // "964" / zusätzlich Präfix streichen - Iraq
            AddCountryInfo("Ireland", "IE", "353", 3);
            AddCountryInfo("Israel", "IL", "972", 9);
            AddCountryInfo("Italy", "IT", "39", 3); // "39" / zusätzlich Präfix streichen - 
            AddCountryInfo("Jamaica", "JM", "1-876", 1); //"1-876" / Nordamerika: USA, Kanada, Karibik 
            AddCountryInfo("Japan", "JP", "81", 8);
            AddCountryInfo("Jordan", "JO", "962", 9);

            // Kazakhstan and the Russian Federation both use "7"; the later entry replaces the
            // earlier one in the lookup, while both remain in the country list.
            AddCountryInfo("Kazakhstan", "KZ", "7", 7);
            AddCountryInfo("Kenya", "KE", "254", 2);
            AddCountryInfo("Kiribati", "KI", "686", 6); // "686" / zusätzlich Präfix streichen - Kiribati
            AddCountryInfo("Korea (North)", "KP", "850", 8);
            AddCountryInfo("Korea (South)", "KR", "82", 8);
            AddCountryInfo("Kuwait", "KW", "965", 9); // "965" / zusätzlich Präfix streichen - Kuwait
            AddCountryInfo("Kyrgyzstan", "KG", "996", 9);
            AddCountryInfo("Latvia", "LV", "371", 3); // "371" / zusätzlich Präfix streichen - 
            AddCountryInfo("Lebanon", "LB", "961", 9);
            AddCountryInfo("Lesotho", "LS", "266", 2); // "266" / zusätzlich Präfix streichen - 

            AddCountryInfo("Liberia", "LR", "231", 2); // "231" / zusätzlich Präfix streichen - 
            AddCountryInfo("Liechtenstein", "LI", "423", 4); // "423" / zusätzlich Präfix streichen - Liechtenstein
            AddCountryInfo("Lithuania", "LT", "370", 3);
            AddCountryInfo("Luxembourg", "LU", "352", 3); // "352" / zusätzlich Präfix streichen - Luxemburg
            AddCountryInfo("Macau", "MO", "853", 8); // "853" / zusätzlich Präfix streichen - Macau
            AddCountryInfo("Macedonia", "MK", "389", 3);
            AddCountryInfo("Madagascar", "MG", "261", 2);
            AddCountryInfo("Malawi", "MW", "265", 2); // "265" / zusätzlich Präfix streichen - Malawi
            AddCountryInfo("Malaysia", "MY", "60", 6);
            AddCountryInfo("Maldives", "MV", "960", 9); // "960" / zusätzlich Präfix streichen - Maldives

            AddCountryInfo("Mali", "ML", "223", 2); // "223" / zusätzlich Präfix streichen - 
            AddCountryInfo("Malta", "MT", "356", 3); // "356" / zusätzlich Präfix streichen - 
            AddCountryInfo("Marshall Islands", "MH", "692", 6);
            AddCountryInfo("Martinique", "MQ", "596", 5);
            AddCountryInfo("Mauritania", "MR", "222", 2); // "222" / zusätzlich Präfix streichen - 
            AddCountryInfo("Mauritius", "MU", "230", 2); // "230" / zusätzlich Präfix streichen - 
            AddCountryInfo("Mayotte", "YT", "269", 2); // "269" / zusätzlich Präfix streichen - Mayotte
            AddCountryInfo("Mexico", "MX", "52", 5);
            AddCountryInfo("Micronesia", "FM", "691", 6);
            AddCountryInfo("Moldova", "MD", "373", 3);

            AddCountryInfo("Monaco", "MC", "377", 3); // "377" / zusätzlich Präfix streichen - 
            AddCountryInfo("Mongolia", "MN", "976", 9);
            AddCountryInfo("Montserrat", "MS", "1-664", 1);
            AddCountryInfo("Morocco", "MA", "212", 2);
            AddCountryInfo("Mozambique", "MZ", "258", 2); // "258" / zusätzlich Präfix streichen - 
            AddCountryInfo("Myanmar", "MM", "95", 9);
            AddCountryInfo("Namibia", "NA", "264", 2);
            AddCountryInfo("Nauru", "NR", "674", 6); // "674" / zusätzlich Präfix streichen - Nauru
            AddCountryInfo("Nepal", "NP", "977", 9);
            AddCountryInfo("Netherlands", "NL", "31", 3);

            AddCountryInfo("Netherlands Antilles", "AN", "599", 5);
            AddCountryInfo("New Zeland", "NZ", "64", 6);
            AddCountryInfo("Nicaragua", "NI", "505", 5); // "505" / zusätzlich Präfix streichen - 
            AddCountryInfo("Niger", "NE", "227", 2); // "227" / zusätzlich Präfix streichen - 
            AddCountryInfo("Nigeria", "NG", "234", 2);
            AddCountryInfo("Niue", "NU", "683", 6); // "683" / zusätzlich Präfix streichen - Niue
            AddCountryInfo("Norfolk Island", "NF", "672", 6);
            AddCountryInfo("Northern Mariana Islands", "MP", "1-670", 1);
            AddCountryInfo("Norway", "NO", "47", 4); // "47" / zusätzlich Präfix streichen - 
            AddCountryInfo("Oman", "OM", "968", 9); // "968" / zusätzlich Präfix streichen - Oman

            AddCountryInfo("Pakistan", "PK", "92", 9);
            AddCountryInfo("Palau", "PW", "680", 6); // "680" / zusätzlich Präfix streichen - Palau
            AddCountryInfo("Panama", "PA", "507", 5); // "507" / zusätzlich Präfix streichen - Palama
            AddCountryInfo("Papua New Guinea", "PG", "675", 6);
            AddCountryInfo("Paraguay", "PY", "595", 5);
            AddCountryInfo("Peru", "PE", "51", 5);
            AddCountryInfo("Philippines", "PH", "63", 6);
            AddCountryInfo("Poland", "PL", "48", 4); // "48" / zusätzlich Präfix streichen - 
            AddCountryInfo("Portugal", "PT", "351", 3); // "351" / zusätzlich Präfix streichen - 
            AddCountryInfo("Puerto Rico", "PR", "1-787", 1); //"1-787" / Nordamerika: USA, Kanada, Karibik

            AddCountryInfo("Qatar", "QA", "974", 9); // "974" / zusätzlich Präfix streichen - Qatar
            AddCountryInfo("Reunion", "RE", "262", 2);
            AddCountryInfo("Romania", "RO", "40", 4);
            AddCountryInfo("Russian Federation", "RU", "7", 7);
            AddCountryInfo("Rwanda", "RW", "250", 2); // "250" / zusätzlich Präfix streichen - Ruanda
            AddCountryInfo("Saint Kitts and Nevis", "KN", "1-869", 1); // "1-869" St.-Kitts, Nevis / zusätzlich Präfix streichen - 
            AddCountryInfo("Saint Lucia", "LC", "1-758", 1); // "1-758" / zusätzlich Präfix streichen - 
            AddCountryInfo("San Marino", "SM", "378", 3); // "378" / zusätzlich Präfix streichen - 
            AddCountryInfo("Sao Tome and Principe", "ST", "239", 2); // "239" / zusätzlich Präfix streichen - 
            AddCountryInfo("Saudi Arabia", "SA", "966", 9);

            AddCountryInfo("Senegal", "SN", "221", 2); // "221" / zusätzlich Präfix streichen - 
            AddCountryInfo("Seychelles", "SC", "248", 2); // "248" / zusätzlich Präfix streichen - 
            AddCountryInfo("Sierra Leone", "SL", "232", 2);
            AddCountryInfo("Singapore", "SG", "65", 6); // "65" / zusätzlich Präfix streichen - 
            AddCountryInfo("SlovakRepublic", "SK", "421", 4);
            AddCountryInfo("Slovenia", "SI", "386", 3);
            AddCountryInfo("Solomon Islands", "SB", "677", 6); // "677" / zusätzlich Präfix streichen - Solomon Islands
            AddCountryInfo("Somalia", "SO", "252", 2); // "252" / zusätzlich Präfix streichen - Sonalia
            AddCountryInfo("South Africa", "ZA", "27", 2);
            AddCountryInfo("Sri Lanka", "LK", "94", 9);

            AddCountryInfo("Sudan", "SD", "249", 2);
            AddCountryInfo("Suriname", "SR", "597", 5);
            AddCountryInfo("Swaziland", "SZ", "268", 2); // "268" / zusätzlich Präfix streichen - 
            AddCountryInfo("Sweden", "SE", "46", 4);
            AddCountryInfo("Switzerland", "CH", "41", 4);
            AddCountryInfo("Syrian Arab Republic", "SY", "963", 9);
            AddCountryInfo("Taiwan", "TW", "886", 8);
            AddCountryInfo("Tajikistan", "TJ", "992", 9);
            AddCountryInfo("Tanzania", "TZ", "255", 2);
            AddCountryInfo("Thailand", "TH", "66", 6);

            AddCountryInfo("Togo", "TG", "228", 2);
            AddCountryInfo("Tokelau", "TK", "690", 6); // "690" / zusätzlich Präfix streichen - Tokelau
            AddCountryInfo("Tonga", "TO", "676", 6); // "676" / zusätzlich Präfix streichen - Tonga
            AddCountryInfo("Trinidad and Tobago", "TT", "1-868", 1); //"1-868" / Nordamerika: USA, Kanada, Karibik  
            AddCountryInfo("Tunisia", "TN", "216", 2); // "216" / zusätzlich Präfix streichen - Tunisia
            AddCountryInfo("Turkey", "TR", "90", 9);
            AddCountryInfo("Turkmenistan", "TM", "993", 9);
            AddCountryInfo("Turks and Caicos Islands", "TC", "1-649", 1);
            AddCountryInfo("Tuvalu", "TV", "688", 6); // "688" / zusätzlich Präfix streichen -  Tuvalu
            AddCountryInfo("Uganda", "UG", "256", 2);

            AddCountryInfo("Ukraine", "UA", "380", 3);
            AddCountryInfo("United Arab Emirates", "AE", "971", 9); // "971" / zusätzlich Präfix streichen - United Arab Emirates
            AddCountryInfo("UnitedKingdom", "UK", "44", 4);
            AddCountryInfo("Uruguay", "UY", "598", 5);
            AddCountryInfo("USA", "US", "1", 1); //"1" / Nordamerika: USA, Kanada, Karibik
            AddCountryInfo("Uzbekistan", "UZ", "998", 9);
            AddCountryInfo("Vanuatu", "VU", "678", 6); // "678" / zusätzlich Präfix streichen - 
            AddCountryInfo("Venezuela", "VE", "58", 5);
            AddCountryInfo("Viet Nam", "VN", "84", 8);
            AddCountryInfo("Western Sahara", "EH", "685", 6); // "685" / zusätzlich Präfix streichen - 

            AddCountryInfo("Yemen", "YE", "967", 9);
            AddCountryInfo("Zambia", "ZM", "260", 2);
            AddCountryInfo("Zimbabwe", "ZW", "263", 2);
        }

        // Add Landesdatum to the list:
        // CountryName, LanguageCode, CountryCode, Zone
        private static void AddCountryInfo(string countryName, string languageCode, string countryCode, int zone)
        {
            // Derives the dialing rules of a country from its zone: zone 1 uses "011" and "911",
            // zone 6 uses "0011" and "000", zone 9 uses "010", and all other zones use "00", "112"
            // and a long-distance prefix of "0" unless the code is in the set without one. Numbers
            // specific to a country code are added afterwards.
            String internationalCallPrefix, longDistanceCallPrefix;

            var emergencyNumbers = new HashSet<string>();

            switch (zone)
            {
                case 1: // USA, Kanada und andere Staaten des nordamerikanischen Festnetzplans
                    internationalCallPrefix = "011";
                    longDistanceCallPrefix = String.Empty;
                    // Example: "1-264" is stored as "1". The original value is kept only in the
                    // arguments, not in the CountryInfo.
                    if (countryCode.StartsWith("1-"))
                    {
                        countryCode = "1";
                    }

                    emergencyNumbers.Add("911");
                    break;
                case 6:
                    internationalCallPrefix = "0011";
                    longDistanceCallPrefix = String.Empty;
                    // Example: "61-89164" is stored as "61".
                    if (countryCode.StartsWith("61-"))
                    {
                        countryCode = "61";
                    }

                    emergencyNumbers.Add("000");
                    break;
                // Zone 9 adds no base emergency number. Those countries have only the numbers from
                // the switch on the numeric code below, so a code without a case there, such as
                // "966", ends up with an empty set.
                case 9:
                    internationalCallPrefix = "010";
                    longDistanceCallPrefix = String.Empty;
                    break;
                default:
                    // Example: Austria "43" is not in the set and gets "0"; Italy "39" is in the
                    // set and gets an empty prefix.
                    if (CountriesWithoutLongDistancePrefix.Contains(countryCode))
                    {
                        longDistanceCallPrefix = "";
                    }
                    else
                    {
                        longDistanceCallPrefix = "0";
                    }

                    internationalCallPrefix = "00";
                    emergencyNumbers.Add("112");
                    break;
            }

            // A code that does not parse leaves civilCode at zero, which matches no case, so only
            // the zone numbers apply. Example: Germany "49" ends up with "112" from its zone plus
            // "110" from here.
            int.TryParse(countryCode, out int civilCode);
            switch (civilCode)
            {
                case 7:
                    emergencyNumbers.Add("101");
                    emergencyNumbers.Add("102");
                    emergencyNumbers.Add("103");
                    break;
                case 30:
                    emergencyNumbers.Add("100");
                    emergencyNumbers.Add("166");
                    emergencyNumbers.Add("199");
                    break;
                case 32:
                    emergencyNumbers.Add("100");
                    emergencyNumbers.Add("101");
                    break;
                case 33:
                    emergencyNumbers.Add("15");
                    emergencyNumbers.Add("17");
                    emergencyNumbers.Add("18");
                    break;
                case 34:
                    emergencyNumbers.Add("061");
                    emergencyNumbers.Add("080");
                    emergencyNumbers.Add("091");
                    emergencyNumbers.Add("092");
                    break;
                case 39:
                    emergencyNumbers.Add("113");
                    emergencyNumbers.Add("115");
                    emergencyNumbers.Add("118");
                    break;
                case 41:
                case 423: //Liechtenstein
                    emergencyNumbers.Add("117");
                    emergencyNumbers.Add("118");
                    emergencyNumbers.Add("144");
                    break;
                case 43:
                    emergencyNumbers.Add("133");
                    emergencyNumbers.Add("122");
                    emergencyNumbers.Add("144");
                    break;
                case 44:
                    emergencyNumbers.Add("999");
                    break;
                case 47:
                    emergencyNumbers.Add("110");
                    emergencyNumbers.Add("113");
                    break;
                case 48:
                    emergencyNumbers.Add("997");
                    emergencyNumbers.Add("998");
                    emergencyNumbers.Add("999");
                    break;
                case 49:
                    emergencyNumbers.Add("110");
                    break;
                case 55:
                    emergencyNumbers.Add("190");
                    emergencyNumbers.Add("192");
                    emergencyNumbers.Add("193");
                    emergencyNumbers.Add("911");
                    break;
                case 64:
                    emergencyNumbers.Add("111");
                    break;
                case 65:
                    emergencyNumbers.Add("995");
                    emergencyNumbers.Add("999");
                    break;
                case 81:
                    emergencyNumbers.Add("110");
                    emergencyNumbers.Add("119");
                    break;
                case 86:
                    emergencyNumbers.Add("110");
                    emergencyNumbers.Add("119");
                    emergencyNumbers.Add("120");
                    break;
                case 90:
                    emergencyNumbers.Add("110");
                    emergencyNumbers.Add("155");
                    break;
                case 91:
                    emergencyNumbers.Add("101");
                    emergencyNumbers.Add("102");
                    emergencyNumbers.Add("103");
                    emergencyNumbers.Add("108");
                    break;
                case 352:
                    emergencyNumbers.Add("113");
                    break;
                case 353:
                    emergencyNumbers.Add("999");
                    break;
                case 962:
                    emergencyNumbers.Add("112");
                    emergencyNumbers.Add("911");
                    break;
                case 971:
                    emergencyNumbers.Add("997");
                    emergencyNumbers.Add("998");
                    emergencyNumbers.Add("999");
                    break;
                case 972:
                    emergencyNumbers.Add("100");
                    emergencyNumbers.Add("101");
                    emergencyNumbers.Add("102");
                    break;
            }

            // The CountryInfo receives the country code after the zone 1 and zone 6 shortening, so
            // lookups by "1" or "61" find these entries.
            var countryInfo = new CountryInfo(countryCode, internationalCallPrefix, longDistanceCallPrefix, countryName,
                languageCode, emergencyNumbers);

            _countryInfos.Add(countryInfo);
            // The indexer overwrites instead of throwing, so when several countries share a code
            // the last one added is the one CountryCode finds.
            _countryInfosByCountryCode[countryCode] = countryInfo;
            // This list receives the two-letter code passed as languageCode, one per call,
            // including entries that share a numeric country code.
            _supportedCountryCodes.Add(languageCode);
        }

        /// <summary>
        /// Static tables shared by every instance and filled once by InitializeCountryInfos;
        /// _countryInfos doubles as the "already initialized" marker.
        /// </summary>
        private static Dictionary<string, CountryInfo> _countryInfosByCountryCode;
        private static List<CountryInfo> _countryInfos;
        private static List<string> _supportedCountryCodes;
        /// <summary>
        /// Used only by the login handler to look up the own user and the primary external number;
        /// a null value makes that handler return without changes.
        /// </summary>
        private IRestUsersService _restUsersService;
        private IRestPhoneNumbersService _restPhoneNumbersService;
        /// <summary>
        /// Static, so replacing it through any instance's CountryCode setter changes what
        /// IsEmergencyNumber and IsServiceNumber report for all instances.
        /// </summary>
        private static HashSet<string> _defaultEmergencyNumbers;
    }
}
