/*
 * Wraps a signal phone number for display as an on/off toggle, a formatted number or withheld
 * label, and an optional group name. The starting Enabled value is kept separately.
 */
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Localization;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

public class SettingsTelephonySignalPhoneNumberViewModel : ReactiveObject
{
    private readonly OneHubSignalPhoneNumber _signalPhoneNumber;

    public SettingsTelephonySignalPhoneNumberViewModel(OneHubSignalPhoneNumber signalPhoneNumber, string groupName)
    {
        _signalPhoneNumber = signalPhoneNumber;
        Enabled = _signalPhoneNumber.Enabled;
        GroupName = groupName ?? string.Empty;
        // An empty Id or "0" means the number is withheld and gets the withheld label. Otherwise
        // it reads, for example, "+49 30 123456".
        Number = string.IsNullOrEmpty(_signalPhoneNumber.PhoneNumber.Id) || _signalPhoneNumber.PhoneNumber.Id == "0"
            ? LocalizationResource.SettingsTelephonySignalNumberWithHeld
            : $"+{_signalPhoneNumber.PhoneNumber.CountryCode} {_signalPhoneNumber.PhoneNumber.NationalDestinationCode} {_signalPhoneNumber.PhoneNumber.SubscriberNumber}";
        // Stays fixed at the constructor value while Enabled follows the toggle, so the two can be
        // compared.
        InitialEnabled = _signalPhoneNumber.Enabled;
    }

    [Reactive]
    public bool Enabled { get; set; }

    public string Id => _signalPhoneNumber.PhoneNumber.Id;

    public string GroupName { get; }

    public bool GroupVisible => !string.IsNullOrEmpty(GroupName);

    /// <summary>
    /// Uses the same test that chose the withheld label in the constructor.
    /// </summary>
    public bool IsWithheld => string.IsNullOrEmpty(Id) || Id == "0";

    public string Number { get; }

    public bool InitialEnabled { get; }
}
