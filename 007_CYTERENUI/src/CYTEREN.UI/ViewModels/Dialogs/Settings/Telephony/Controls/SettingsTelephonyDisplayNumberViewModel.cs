/*
 * Settings section for choosing which phone number is shown as the display number. Each activation
 * loads the current display number id and the available numbers from the phone service, marks the
 * matching entry as selected and publishes the list; deactivation clears both. IsChanged records
 * the single selected entry and reports a change when its id differs from the loaded one.
 * DoAfterSave sends the recorded entry's id to the service, so it depends on IsChanged having run
 * before the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

public class SettingsTelephonyDisplayNumberViewModel : SettingsSectionViewModel
{
    #region Init

    public override SettingsSection SettingsSection => SettingsSection.TelephonyDisplayNumber;

    #endregion


    #region Variables

    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly IUciPhoneService? _uciPhoneService;

    /// <summary>
    /// The id loaded from the service, used as the baseline in IsChanged.
    /// </summary>
    private string? _primaryPhoneNumberId;
    /// <summary>
    /// IsChanged sets this and DoAfterSave reads it.
    /// </summary>
    private PhoneNumberInfo? _selectedDisplayNumber;

    #endregion


    #region Properties

    [Reactive]
    public List<PhoneNumberInfo>? PhoneNumberInfos { get; set; }

    #endregion


    public SettingsTelephonyDisplayNumberViewModel(IUciPhoneService? uciPhoneService = null)
    {
        // A service passed in takes precedence; otherwise one is resolved from the Splat locator.
        _uciPhoneService = uciPhoneService ?? Locator.Current.GetService<IUciPhoneService>();

        Anchor = new(LocalizationResource.SettingsTelephonyDisplayNumber, ImageManager.GetImageUri("display_number.svg", ImageCategory.Settings));
        this.WhenActivated(disposable =>
        {
            // The load is started without awaiting it, and errors are logged inside the method.
            LoadSettingsAsync();
            Disposable.Create(() =>
            {
                // Cleared on deactivation, so the next activation loads fresh data.
                _primaryPhoneNumberId = null;
                PhoneNumberInfos = null;
            }).DisposeWith(disposable);
        });
    }


    #region Methods

    public override bool IsChanged()
    {
        // SingleOrDefault throws if more than one entry is selected. It yields null when none is
        // selected or the list is not loaded.
        _selectedDisplayNumber = PhoneNumberInfos?.SingleOrDefault(displayNumber => displayNumber.IsSelected);

        // With no entry selected, no change is reported.
        if (_selectedDisplayNumber is not null && !_primaryPhoneNumberId!.Equals(_selectedDisplayNumber.NumberId))
        {
            return true;
        }

        return false;
    }


    protected override async Task DoAfterSave()
    {
        if (_selectedDisplayNumber is not null)
        {
            await _uciPhoneService!.SetDisplayNumberIdAsync(_selectedDisplayNumber.NumberId);
        }
    }

    private async void LoadSettingsAsync()
    {
        try
        {
            // The current id is awaited first because the loop below needs it to mark the matching
            // entry.
            _primaryPhoneNumberId = await _uciPhoneService?.GetDisplayNumberIdAsync()!;

            var displayNumbers = await _uciPhoneService?.GetAvailableDisplayNumbersAsync()!;

            displayNumbers.ForEach(displayNumber =>
                {
                    if (displayNumber.NumberId.Equals(_primaryPhoneNumberId))
                    {
                        displayNumber.IsSelected = true;
                    }
                });

            // The list is published only after marking, so the view sees the selection on its
            // first binding.
            PhoneNumberInfos = displayNumbers;
        }
        catch (Exception e)
        {
            // If either call fails, PhoneNumberInfos stays unset, and IsChanged then reports no
            // change.
            Logger.Error(e);
        }
    }
    #endregion
}
