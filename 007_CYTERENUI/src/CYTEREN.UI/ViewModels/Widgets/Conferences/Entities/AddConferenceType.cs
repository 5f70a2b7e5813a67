/*
 * Enums for whether a conference is being added or edited, and for whether it is planned or
 * terminated. The second enum carries localized display names.
 */
using System.ComponentModel;
using CYTEREN.Localization;

namespace CYTEREN.UI.ViewModels.Widgets.Conferences.Entities;

public enum AddConferenceType : int
{
    /// <summary>
    /// Numbering starts at 1, so a default AddConferenceType value of 0 matches no named member.
    /// </summary>
    New = 1,
    Edit = 2
}

[TypeConverter(typeof(EnumLocalizationConverter))]
public enum ConferenceType : int
{
    [EnumLocalization(nameof(LocalizationResource.EnumConferenceTypePlanned), typeof(LocalizationResource))]
    Planned = 0,

    [EnumLocalization(nameof(LocalizationResource.EnumConferenceTypeTerminated), typeof(LocalizationResource))]
    Terminated = 1
}
