using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Audio;
using CYTEREN.Domain.Services.BusyLight;
using CYTEREN.Domain.Services.Capability;
using CYTEREN.Domain.Services.Capability.Models;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Headsets;
using CYTEREN.Domain.Services.Outlook;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Services.Tapi;
using CYTEREN.Domain.Utils;
using CYTEREN.Domain.WCF.Services.Interfaces;
using CYTEREN.Domain.WCF.Wcf;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Hotkeys;
using CYTEREN.UI.Services.Status;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;

namespace CYTEREN.UI.ViewModels
{
    /// <summary>
    /// Orchestrates application startup services and initializes Windows integration components.
    /// Manages service startup, audio configuration, hotkey registration, and system protocol registration.
    /// </summary>
    public class StartupController : IDisposable
    {

        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        /// <summary>
        /// Holds both startup subscriptions so that Dispose can end them.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = [];
        private bool _disposed;
        private readonly ISipService _sipService;
        private readonly IAudioPlayerService _audioPlayerService;
        private readonly IRingerService _ringerService;
        private readonly IBusyLightService _busyLightService;
        private readonly ITapiService _tapiService;
        private readonly IChatService _chatService;
        private readonly IWcfService _wcfService;
        private readonly IStatusService _statusService;
        private readonly IOneHubCapabilityService _oneHubCapabilityService;
        private readonly IWorkspaceService _workspaceService;

        /// <summary>
        /// Initializes the startup controller and establishes service dependencies.
        /// Applies the stored settings once the services are connected and registers
        /// the Windows integration once the main window is ready.
        /// </summary>
        public StartupController(
            IOneHubConnectionService? oneHubConnectionService = null,
            IDialogService? dialogService = null, IOutlookService? outlookService = null,
            IHeadsetService? headsetService = null, ISipService? sipService = null, IRingerService? ringerService = null,
            IAudioPlayerService? audioPlayerService = null, IBusyLightService? busyLightService = null, ITapiService? tapiService = null,
            IChatService? chatService = null, IWcfService? wcfService = null, IStatusService? statusService = null,
            IOneHubCapabilityService? oneHubCapabilityService = null, IWorkspaceService? workspaceService = null,
            IHotKeyService? hotKeyService = null)
        {
            _sipService = sipService.EnsureService();
            _audioPlayerService = audioPlayerService.EnsureService();
            _ringerService = ringerService.EnsureService();
            _busyLightService = busyLightService.EnsureService();
            _tapiService = tapiService.EnsureService();
            _chatService = chatService.EnsureService();
            _wcfService = wcfService.EnsureService();
            _statusService = statusService.EnsureService();
            _oneHubCapabilityService = oneHubCapabilityService.EnsureService();
            _workspaceService = workspaceService.EnsureService();
            // These five services are kept only as locals. The subscription lambdas below capture
            // them, so they stay reachable after the constructor returns.
            oneHubConnectionService = oneHubConnectionService.EnsureService();
            dialogService = dialogService.EnsureService();
            outlookService = outlookService.EnsureService();
            headsetService = headsetService.EnsureService();
            hotKeyService = hotKeyService.EnsureService();

            // Only the first connected status is handled; later reconnects do not reapply the
            // settings. The work runs on the task pool, not the UI thread. Only SetAudioDevices
            // catches its own errors, so a throw in any other step skips every step after it.
            _cleanUp.Add(oneHubConnectionService.ServicesConnectionStatusChanged
                .Where(servicesConnectionStatus => servicesConnectionStatus.Connected)
                .Take(1)
                .ObserveOn(ReactiveUI.RxApp.TaskpoolScheduler)
                .Subscribe(_ =>
                {
                    if (SettingsManager.Settings.UseHeadsetSdks)
                    {
                        headsetService.InitializeHeadsetSdks();
                    }

                    SetAudioDevices();
                    SetRingtonesAndDevices();
                    SetBusyLight();
                    SetKiNoiseFiltering();
                    SetSipLogging();
                    SetTapiSettings();
                    SetChatSettings();
                    StartWcfService();
                    EnforceCapabilities();
                }));

            // The first emission is taken whatever its value. Hotkeys are registered on the main
            // thread before the switch to the task pool, so they are in place before any registry
            // work starts.
            _cleanUp.Add(dialogService.MainWindowReadyChanged
                .Take(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => hotKeyService.RegisterHotkeys())
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(_ =>
                {
                    // This must run before the next line, because it can rewrite
                    // IsImProviderActivated, which ActivateImProvider then reads.
                    SetCheckRegisteredImProvider();
                    RegistryUtils.ActivateImProvider(true, SettingsManager.Settings.IsImProviderActivated);
                    RegistryUtils.RegisterProtocols();
                    RegistryUtils.ConfigureAutostart(SettingsManager.Settings.StartAutomatically);
                    CommonUtils.AddFaxPrinterShortcut();
                    CommonUtils.ApplyFaxPrinterConfiguration(SettingsManager.Settings.ConfigureFaxPrinterOnStart);
                    ApplyAutoAwayConfiguration();
                    // The connection attempt is not awaited here, and its result is only logged.
                    outlookService.TryConnectAsync().Await(isMsGraphConnected => _logger.Debug($"Connected to MS 365 Graph: {isMsGraphConnected}"));
                }));
        }


        /// <summary>
        /// Determines whether the application should be registered as the system's IM provider.
        /// Asks the user when the registration does not match the stored setting or a first-run check is pending;
        /// on ARM64 the IM provider is always deactivated.
        /// </summary>
        private void SetCheckRegisteredImProvider()
        {
            // On ARM64 both flags are forced off and no question is shown, so the following
            // ActivateImProvider call always receives false there.
            if (ProcessUtils.IsArm64())
            {
                SettingsManager.Settings.IsImProviderActivated = false;
                SettingsManager.Settings.CheckRegisteredImProvider = false;
                return;
            }

            string currentImProvider = RegistryUtils.GetImProvider();
            bool storedValue = SettingsManager.Settings.IsImProviderActivated;
            bool checkOnceOnFirstAppStart = SettingsManager.Settings.CheckRegisteredImProvider;

            // No user decision needed - settings already match system state and no first-run prompt pending
            if ((currentImProvider == "Cyteren" & storedValue) && !checkOnceOnFirstAppStart)
            {
                return;
            }

            // No user decision needed - settings already match system state and no first-run prompt pending
            if (currentImProvider != "Cyteren" && !storedValue && !checkOnceOnFirstAppStart)
            {
                return;
            }

            // Reached when the registration and the stored setting disagree, or when the first-run
            // check is pending. If no IM provider is registered, it is enabled without asking.
            // Otherwise the user is asked.
            bool? enableImProvider = string.IsNullOrEmpty(currentImProvider) ? true : CommonUtils.TryShowQuestionMessageBox(string.Format(LocalizationResource.RegisterImProvider, RegistryUtils.GetImProviderName()), LocalizationResource.WindowMainTitle);

            // A null answer changes neither setting, so the same check and question come back on
            // the next start.
            if (enableImProvider == null)
            {
                return;
            }

            SettingsManager.Settings.CheckRegisteredImProvider = false;
            SettingsManager.Settings.IsImProviderActivated = (bool)enableImProvider;
        }


        /// <summary>
        /// Configures audio input/output devices for both SIP calls and notification playback.
        /// </summary>
        private void SetAudioDevices()
        {
            try
            {
                // Applies user-selected microphone and speaker devices to SIP service for call audio
                _sipService.SetAudioDevices(SettingsManager.Settings.ConfiguredMicrophoneDeviceName, SettingsManager.Settings.ConfiguredSpeakerDeviceName, SettingsManager.Settings.PreferDefaultCommunicationDevice);
                // Separately configures speaker device specifically for ringtone and notification sound playback
                _audioPlayerService.SetAudioDeviceSettings(SettingsManager.Settings.ConfiguredSpeakerDeviceName, SettingsManager.Settings.PreferDefaultCommunicationDevice);
            }
            catch (Exception ex)
            {
                // The error is only logged, so the ringtone, busy light and later steps still run
                // with the previous audio devices.
                _logger.Error(ex);
            }
        }


        /// <summary>
        /// Configures ringtone audio and notification sound device selection.
        /// Applies ringtone selection, available ringtone device(s) and initializes RingerService with configured device.
        /// </summary>
        private void SetRingtonesAndDevices()
        {
            List<string> ringtoneFiles = ValidateRingtoneFiles(); // Filter and validate ringtone files
            AddCustomRingtones(_ringerService, ringtoneFiles);
            SetRingtones(_ringerService);
            _ringerService.SetRingingDevice(SettingsManager.Settings.ConfiguredRingtoneDeviceName); // Initialize RingerService with user-configured notification device
        }

        private List<string> ValidateRingtoneFiles()
        {
            List<string> existingFiles = [.. SettingsManager.Settings.RingtoneFiles.Where(file => File.Exists(file))]; // Filter out ringtone files which don't exist anymore
            // Reset ringtone selection if selected internal file no longer exists
            if (SettingsManager.Settings.RingtoneFiles.Contains(SettingsManager.Settings.InternalRingtoneFile) & !existingFiles.Contains(SettingsManager.Settings.InternalRingtoneFile))
            {
                // A selection is cleared only if its file was listed in RingtoneFiles and is now
                // missing. A selected file that was never in the list is kept as is.
                SettingsManager.Settings.InternalRingtoneFile = string.Empty;
            }

            // Reset external ringtone selection if selected external file no longer exists
            if (SettingsManager.Settings.RingtoneFiles.Contains(SettingsManager.Settings.ExternalRingtoneFile) & !existingFiles.Contains(SettingsManager.Settings.ExternalRingtoneFile))
            {
                SettingsManager.Settings.ExternalRingtoneFile = string.Empty;
            }

            // The stored list is replaced by the filtered one. For example, three entries with one
            // deleted file leave two entries.
            SettingsManager.Settings.RingtoneFiles = existingFiles;
            return existingFiles;
        }

        private void AddCustomRingtones(IRingerService ringerService, List<string> ringtoneFiles)
        {
            // Add custom ringtone files from settings to RingerService
            ringtoneFiles.ForEach(ringerService.AddRingtone);
        }

        private void SetRingtones(IRingerService ringerService)
        {
            // When ringing is off, nothing is assigned to the ringer, so it keeps whatever values
            // it already holds. Past this check UseRinging is always true.
            if (SettingsManager.Settings.UseRinging == false)
            {
                return;
            }

            ringerService.UseRinging = SettingsManager.Settings.UseRinging;
            ringerService.RingingInternalFileName = SettingsManager.Settings.InternalRingtoneFile;
            ringerService.RingingExternalFileName = SettingsManager.Settings.ExternalRingtoneFile;
        }


        /// <summary>
        /// Configures the Kuando BusyLight usage together with its ringing sound and volume.
        /// </summary>
        private void SetBusyLight()
        {
            _busyLightService.UseKuandoBusyLight = SettingsManager.Settings.UseKuandoBusyLight;
            _busyLightService.BusyLightRingingSound = SettingsManager.Settings.KuandoBusyLightRingingSound;
            _busyLightService.BusyLightRingingVolume = SettingsManager.Settings.KuandoBusyLightRingingVolume;
        }


        /// <summary>
        /// Configures machine learning-based noise filtering for audio.
        /// </summary>
        private void SetKiNoiseFiltering()
        {
            _sipService.KiNoiseFilteringModel = SettingsManager.Settings.KiNoiseFilteringModel;
            _sipService.UseKiNoiseFiltering = SettingsManager.Settings.UseKiNoiseFiltering;
            // The metric value is the bool's text form, "True" or "False".
            Tracking.TrackMetrics("RnNoise", SettingsManager.Settings.UseKiNoiseFiltering.ToString());
        }


        /// <summary>
        /// Configures SIP diagnostic logging for troubleshooting call issues.
        /// </summary>
        private void SetSipLogging()
        {
            _sipService.SetLogLevel(SettingsManager.Settings.LogLevel);
            _sipService.SetRecordLocalAudio(SettingsManager.Settings.TraceLocalAudio);
        }


        /// <summary>
        /// Configures TAPI (Telephony API) diagnostic settings and caller ID display format.
        /// Controls logging verbosity and how caller information appears in integrated telephony applications.
        /// </summary>
        private void SetTapiSettings()
        {
            // The returned task is not awaited, so the caller ID format is set without waiting for
            // the log level change to finish.
            _tapiService.SetLogLevelAsync(SettingsManager.Settings.LogLevel);
            _tapiService.SetTapiCallerIdFormat(SettingsManager.Settings.TapiCallerIdFormat);
        }


        /// <summary>
        /// Configures chat behavior including automatic image acceptance and download location.
        /// Controls whether incoming images are automatically accepted and where received files are saved.
        /// </summary>
        private void SetChatSettings()
        {
            _chatService.SetAutoAcceptImageFiles(SettingsManager.Settings.AcceptIncomingImagesAutomatically);
            _chatService.SetReceivedFilesFolder(SettingsManager.Settings.ReceivedFilesFolder);
        }


        /// <summary>
        /// Initializes and starts the Windows Communication Foundation (WCF) service for inter-process communication.
        /// Creates a connection API with automatic away behavior configuration and wraps it in a service host.
        /// </summary>
        private void StartWcfService()
        {
            // The auto-away setting is read once here, when the connection API is created.
            Domain.Wcf.WcfConnectionApi wcfConnectionApi = new(SettingsManager.Settings.AutoAwayOutlookMeeting);
            ServiceHost serviceHost = new(wcfConnectionApi.EventQueue, wcfConnectionApi);
            _wcfService.StartWcfService(serviceHost, wcfConnectionApi);
        }


        /// <summary>
        /// Enforces workspace visibility based on service capabilities.
        /// Shows the Call Journal workspace only when the required service capability is available.
        /// </summary>
        private void EnforceCapabilities()
        {
            string callJournalWorkspaceId = "HtYuwl/VnUGT/KWoyDnUOA==";
            // The capability result is passed through unchanged, so this call runs on every start
            // whether the capability is present or not.
            _workspaceService.ChangeWorkspaceVisibility(callJournalWorkspaceId, _oneHubCapabilityService.HasServiceCapability(OneHubServiceCapability.CallJournal));
        }


        /// <summary>
        /// Applies initial presence configuration on application startup.
        /// Initializes the status service with current presence settings to ensure
        /// idle time tracking and auto-away features are properly configured from application launch.
        /// </summary>
        private void ApplyAutoAwayConfiguration()
        {
            _statusService.UpdateIdleTime();
        }


        /// <summary>
        /// Disposing the composite also drops any subscription that has not fired yet. If this runs
        /// before the connection or the main window is ready, those startup steps never run.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _cleanUp.Dispose();
            _disposed = true;
        }
    }
}
