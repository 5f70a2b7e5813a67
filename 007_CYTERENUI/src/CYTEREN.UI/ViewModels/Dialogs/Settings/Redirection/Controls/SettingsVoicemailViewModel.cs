/*
 * Provides the voicemail section of the settings dialog as two commands. One records a tracking
 * metric and then asks the phone service to call the fixed number "*9". The other opens the
 * configured NetworkHost. The section has no editable values, so it adds no change detection or
 * save logic of its own.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.Various;
using SolvaRia.Utils;
using CYTEREN.Utils;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls
{
    public class SettingsVoicemailViewModel : SettingsSectionViewModel
    {
        #region Fields

        private readonly IPhoneService _phoneService;

        #endregion

        #region Properties

        public override SettingsSection SettingsSection => SettingsSection.Voicemail;
        public ICommand CallVoicemailCommand { get; }
        public ICommand OpenWebAppCommand { get; }

        #endregion

        #region Constructors

        public SettingsVoicemailViewModel(IPhoneService phoneService = null)
        {
            // The phone service is taken from the constructor argument, or resolved from the Splat
            // locator when the argument is null.
            _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();

            Anchor = new AnchorViewModel(LocalizationResource.CommonVoicemail, ImageManager.GetImageUri("voicemail.svg", ImageCategory.Common));
            // CreateFromTask runs the async call and keeps the command unavailable while a call is
            // in progress.
            CallVoicemailCommand = ReactiveCommand.CreateFromTask(CallVoicemailAsync);
            OpenWebAppCommand = ReactiveCommand.Create(OpenWebApp);
        }

        #endregion

        #region Methods

        private async Task CallVoicemailAsync()
        {
            // The metric is recorded before the call is placed, so it is logged even if placing
            // the call then fails.
            SolvaRia.Utils.Utils.Tracking.TrackMetrics("PlaceCall", "SettingsCallVoicemail");
            // Dials "*9" with an empty second argument, using PhoneNumberSource.Alternative as the
            // number source.
            await _phoneService.PlaceCallWithPhoneAsync("*9", string.Empty, PhoneNumberSource.Alternative);
        }

        private void OpenWebApp()
        {
            // Opens whatever value is currently stored in NetworkHost, read at the moment the
            // command runs.
            ProcessUtils.OpenUrl(SettingsManager.Settings.NetworkHost);
        }
        #endregion
    }
}
