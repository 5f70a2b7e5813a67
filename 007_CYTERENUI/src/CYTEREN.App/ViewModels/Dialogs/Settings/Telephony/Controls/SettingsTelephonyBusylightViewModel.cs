/*
 * Settings section that edits whether the busy light is used. Each time the view is activated, the
 * stored flag is copied into UseKuandoBusyLight, and IsChanged compares the edited value with the
 * stored one. SaveAsync writes the value back into the shared settings before the base save runs,
 * and DoAfterSave then passes it to the busy light service.
 */
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.Various;
using SettingsManager = CYTEREN.UI.Various.SettingsManager;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

public class SettingsTelephonyBusylightViewModel : SettingsSectionViewModel
{
    public override SettingsSection SettingsSection => SettingsSection.TelephonyBusylight;
        
    private readonly IBusyLightService _busyLightService;
        
    public bool UseKuandoBusyLight { get; set; }

    public SettingsTelephonyBusylightViewModel(IBusyLightService? busyLightService = null)
    {
        _busyLightService = busyLightService ?? Locator.Current.GetService<IBusyLightService>();
        Anchor = new AnchorViewModel(LocalizationResource.SettingsTelephonyBusylight, ImageManager.GetIconUri("busylight.svg"));
            
        // This runs on every activation, so an edit left unsaved when the view was last shown is
        // replaced by the stored value.
        this.WhenActivated(disposable =>
        {
            UseKuandoBusyLight = SettingsManager.Settings.UseKuandoBusyLight;
        });
    }
        
    public override bool IsChanged()
    {
        // The base check is ORed in, so the section counts as changed if either this flag or
        // anything the base class tracks differs.
        return UseKuandoBusyLight != SettingsManager.Settings.UseKuandoBusyLight || base.IsChanged();
    }
        
    public override async Task<bool> SaveAsync()
    {
        // The value is assigned before the base save is awaited, so the base save sees the new
        // flag.
        SettingsManager.Settings.UseKuandoBusyLight = UseKuandoBusyLight;
        return await base.SaveAsync();
    }

    protected override Task DoAfterSave()
    {
        // The service only learns the new value here, after a save. Toggling the property alone
        // leaves the service unchanged.
        _busyLightService.UseKuandoBusyLight = UseKuandoBusyLight;
        return Task.CompletedTask;
    }
}
