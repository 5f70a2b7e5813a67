/*
 * Lists how often a managed conference recurs; each value carries a LocalizationResource key for
 * its display text, used together with the enum's type converter.
 */
using System.ComponentModel;
using CYTEREN.Localization;

namespace CYTEREN.Domain.Models.Conferences
{
    /// <summary>
    /// How often a managed conference takes place; the values match <see cref="IO.Swagger.Model.ManagedConference.OccurrenceEnum"/>.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizationConverter))]
    public enum RestOccurence
    {
        /// <summary>
        /// Numbering starts at 1, so a default (zero) value names no occurrence.
        /// </summary>
        [EnumLocalization("EnumRestOccurenceOnce", typeof(LocalizationResource))]
        Once = 1,

        [EnumLocalization("EnumRestOccurenceEveryday", typeof(LocalizationResource))]
        Everyday = 2,

        [EnumLocalization("EnumRestOccurenceEveryWeek", typeof(LocalizationResource))]
        EveryWeek = 3,

        [EnumLocalization("EnumRestOccurenceEveryMonth", typeof(LocalizationResource))]
        EveryMonth = 4
    }
}
