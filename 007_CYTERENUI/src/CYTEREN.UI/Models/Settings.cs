/*
 * Holds the user settings that are kept as XML. Each public static Default field supplies a
 * starting value, and the constructor copies those values into the instance properties. Values
 * from stored XML then replace those defaults. Most properties are plain storage. Language, Theme
 * and Culture are the exceptions: they pass straight through to the app-wide localization and
 * theme managers, so assigning them changes the running UI rather than this object.
 * ShowInternalNumberOnFavorite is the one property that reports its changes, through a replaying
 * observable that ignores repeated equal values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml.Serialization;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using Splat;

namespace CYTEREN.UI.Models
{
    /// <summary>
    /// Settings to save
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [Serializable]
    public class Settings : ISettings
    {
        /// <summary>
        /// These defaults are public and mutable. The constructor reads them each time an instance
        /// is created, so changing one affects only Settings created afterwards.
        /// </summary>
        public static bool DefaultUseSoftPhone = true;
        public static bool DefaultReadonlyUseSoftPhone = false;
        public static bool DefaultSelectSoftPhoneOnLogin = false;
        public static bool DefaultSelectSoftPhoneOnAcceptingCall = false;
        public static bool DefaultUseKiNoiseFiltering = true;
        public static string DefaultKiNoiseFilteringModel = string.Empty;
        /// <summary>
        /// Together with the 1920 x 1080 size below, a new Settings starts maximized. Left and Top
        /// get no default and start at 0.
        /// </summary>
        public static System.Windows.WindowState DefaultWindowState = System.Windows.WindowState.Maximized;
        public static double DefaultDpi = 96d;
        public static double DefaultHeight = 1080d;
        public static double DefaultWidth = 1920d;
        public static bool DefaultPinCompactView = true;
        public static bool DefaultShowMissedCallNotification = true;
        public static bool DefaultShowMissedGroupCallNotification = true;
        /// <summary>
        /// Both ringtone defaults name the same file, while RingtoneFiles itself starts as an empty
        /// list in the constructor.
        /// </summary>
        public static string DefaultInternalRingtoneFile = "Ringing.wav";
        public static string DefaultExternalRingtoneFile = "Ringing.wav";
        /// <summary>
        /// Devices are stored by name string: microphone and speaker default to the same name, and
        /// the ringtone device defaults to a different one.
        /// </summary>
        public static string DefaultMicrophoneDeviceName = "Wave mapper communication";
        public static string DefaultSpeakerDeviceName = "Wave mapper communication";
        public static string DefaultRingtoneDeviceName = "Wave mapper";
        public static bool DefaultPreferDefaultCommunicationDevice = false;
        public static bool DefaultUseRinging = true;
        public static bool DefaultUseKuandoBusyLight = true;
        public static string DefaultKuandoBusyLightRingingSound = "Funky";
        public static int DefaultKuandoBusyLightRingingVolume = 0;
        public static bool DefaultShowFloatingCallManagerOnCall = true;
        public static bool DefaultAcceptIncomingImagesAutomatically = true;
        public static bool DefaultShowNotificationOnNewChatMessage = true;
        public static bool DefaultPlaySoundOnNewChatMessage = true;
        /// <summary>
        /// The folder defaults are computed once, when the static fields initialize, by asking
        /// NativeUtils for known folder paths; later changes to those folders are not picked up.
        /// </summary>
        public static string DefaultReceivedFilesFolder = NativeUtils
            .GetKnownFolderPath(KnownFolder.Downloads);

        /// <summary>
        /// The sent-files folder is a subfolder of Downloads, joined by Path.Combine with a
        /// localized folder name. That name is resolved at type initialization, so a later language
        /// switch does not rename it.
        /// </summary>
        public static string DefaultSentFilesFolder = System.IO.Path
            .Combine(NativeUtils.GetKnownFolderPath(KnownFolder.Downloads),
                LocalizationResource.DefaultFolderNameSentFiles);

        /// <summary>
        /// This path is built by plain string concatenation, appending a literal backslash path to
        /// the Windows folder rather than using Path.Combine.
        /// </summary>
        public static string DefaultSoundFileOnNewChatMessage =
            NativeUtils.GetKnownFolderPath(KnownFolder.Windows) + @"\Media\notify.wav";

        public static int DefaultMaxCountArchiveFiles = 5;
        public static int DefaultLogLevel = 4;
        public static bool DefaultTraceLocalAudio = false;
        public static bool DefaultWriteFullDump = false;
        public static bool DefaultWriteReportOnCrash = true;
        /// <summary>
        /// This value is evaluated once at type initialization from the current thread's UI
        /// culture; GetDefaultLanguageCode decides which codes are kept.
        /// </summary>
        public static string DefaultLanguage = GetDefaultLanguageCode();
        public static Theme DefaultTheme = CYTEREN.UI.Models.Theme.Dark;
        public static string DefaultAutoAwayIdleMessage = string.Empty;
        public static string DefaultAutoPresenceOutlookMeetingMessage = string.Empty;
        public static string DefaultAutoPresenceOfflineMessage = string.Empty;
        public static bool DefaultAutoAwayIdle = true;
        public static int DefaultAutoAwayIdleSeconds = 300;
        public static bool DefaultAutoAwayScreenSaver = true;
        public static bool DefaultAutoAwayComputerLocked = true;
        public static bool DefaultAutoAwayOutlookMeeting = true;
        public static bool DefaultIsImProviderActivated = false;
        public static bool DefaultCheckRegisteredImProvider = true;
        public static bool DefaultIsUpdateCheckEnabled = true;
        public static string DefaultAutoUpdateCheckSkipVersion = string.Empty;
        public static bool DefaultShowCallListStatus = true;
        public static bool DefaultShowInternalNumberOnFavorite = false;
        public static PhoneNumberFormat DefaultTapiCallerIdFormat = PhoneNumberFormat.NationalOnly;
        public static bool DefaultSuppressTranscriptionStartedMessage = false;
        public static bool DefaultUseHeadsetSdks = true;
        public static bool DefaultConfigureFaxPrinterOnStart = true;

        /// <summary>
        /// Backing field for ShowInternalNumberOnFavorite; the setter compares against it to
        /// suppress notifications for unchanged values.
        /// </summary>
        private bool _showInternalNumberOnFavorite;

        /// <summary>
        /// A ReplaySubject with a buffer of one keeps only the latest pushed value, so a subscriber
        /// that arrives later immediately receives the most recent change, if there has been one.
        /// </summary>
        private ISubject<bool> _showInternalNumberOnFavoriteChanged = new ReplaySubject<bool>(1);

        /// <summary>
        /// When XmlSerializer creates a Settings it calls this parameterless constructor before
        /// applying stored values, so anything absent from the XML keeps these defaults. On a
        /// terminal server, UseSoftPhone starts false whatever DefaultUseSoftPhone says. For
        /// example, with the default true, a local session gets true and a terminal server session
        /// gets false.
        /// </summary>
        public Settings()
        {
            // Set default values
            UseSoftPhone = !SolvaRia.Utils.Utils.RdpUtils.IsRunningOnTerminalServer() && DefaultUseSoftPhone;
            ReadonlyUseSoftPhone = DefaultReadonlyUseSoftPhone;
            SelectSoftPhoneOnLogin = DefaultSelectSoftPhoneOnLogin;
            SelectSoftPhoneOnAcceptingCall = DefaultSelectSoftPhoneOnAcceptingCall;
            UseKiNoiseFiltering = DefaultUseKiNoiseFiltering;
            KiNoiseFilteringModel = DefaultKiNoiseFilteringModel;
            WindowState = DefaultWindowState;
            Dpi = DefaultDpi;
            Height = DefaultHeight;
            Width = DefaultWidth;
            PinCompactView = DefaultPinCompactView;
            ShowMissedCallNotification = DefaultShowMissedCallNotification;
            ShowMissedGroupCallNotification = DefaultShowMissedGroupCallNotification;
            // Each instance starts with its own empty list rather than null.
            RingtoneFiles = new List<string>();
            InternalRingtoneFile = DefaultInternalRingtoneFile;
            ExternalRingtoneFile = DefaultExternalRingtoneFile;
            ConfiguredMicrophoneDeviceName = DefaultMicrophoneDeviceName;
            ConfiguredSpeakerDeviceName = DefaultSpeakerDeviceName;
            ConfiguredRingtoneDeviceName = DefaultRingtoneDeviceName;
            PreferDefaultCommunicationDevice = DefaultPreferDefaultCommunicationDevice;
            UseRinging = DefaultUseRinging;
            UseKuandoBusyLight = DefaultUseKuandoBusyLight;
            KuandoBusyLightRingingSound = DefaultKuandoBusyLightRingingSound;
            KuandoBusyLightRingingVolume = DefaultKuandoBusyLightRingingVolume;
            ShowFloatingCallManagerOnCall = DefaultShowFloatingCallManagerOnCall;
            AcceptIncomingImagesAutomatically = DefaultAcceptIncomingImagesAutomatically;
            ShowNotificationOnNewChatMessage = DefaultShowNotificationOnNewChatMessage;
            PlaySoundOnNewChatMessage = DefaultPlaySoundOnNewChatMessage;
            ReceivedFilesFolder = DefaultReceivedFilesFolder;
            SentFilesFolder = DefaultSentFilesFolder;
            SoundFileOnNewChatMessage = DefaultSoundFileOnNewChatMessage;
            MaxCountArchiveFiles = DefaultMaxCountArchiveFiles;
            LogLevel = DefaultLogLevel;
            TraceLocalAudio = DefaultTraceLocalAudio;
            WriteFullDump = DefaultWriteFullDump;
            WriteReportOnCrash = DefaultWriteReportOnCrash;
            AutoAwayMessage = DefaultAutoAwayIdleMessage;
            AutoPresenceOutlookMeetingMessage = DefaultAutoPresenceOutlookMeetingMessage;
            AutoPresenceOfflineMessage = DefaultAutoPresenceOfflineMessage;
            AutoAwayIdle = DefaultAutoAwayIdle;
            AutoAwayIdleSeconds = DefaultAutoAwayIdleSeconds;
            AutoAwayScreenSaver = DefaultAutoAwayScreenSaver;
            AutoAwayComputerLocked = DefaultAutoAwayComputerLocked;
            AutoAwayOutlookMeeting = DefaultAutoAwayOutlookMeeting;
            IsImProviderActivated = DefaultIsImProviderActivated;
            CheckRegisteredImProvider = DefaultCheckRegisteredImProvider;
            IsAutoUpdateCheckEnabled = DefaultIsUpdateCheckEnabled;
            AutoUpdateCheckSkipVersion = DefaultAutoUpdateCheckSkipVersion;
            ShowCallListStatus = DefaultShowCallListStatus;
            UseHeadsetSdks = DefaultUseHeadsetSdks;
            ConfigureFaxPrinterOnStart = DefaultConfigureFaxPrinterOnStart;
            // This goes through the notifying setter. The field already holds false and the
            // default is false, so the assignment returns early and the subject stays empty.
            ShowInternalNumberOnFavorite = DefaultShowInternalNumberOnFavorite;
            TapiCallerIdFormat = DefaultTapiCallerIdFormat;
            SuppressTranscriptionStartedMessage = DefaultSuppressTranscriptionStartedMessage;

            // Language and Theme are assigned last and, unlike the rest, write to app-wide state.
            // This line reaches LocalizationManager.ChangeCulture through the Culture setter, and
            // the next line sets ThemeManager.CurrentTheme. As a result, merely constructing a
            // Settings switches the running UI to the default language and theme.
            Language = DefaultLanguage;
            Theme = DefaultTheme;
        }

        /// <summary>
        /// The constructor never assigns this property or several others, such as UciPort, LoginId,
        /// Left, Top, the custom hosts and the release channels. They start at their type default:
        /// null for strings, 0 for numbers and false for bools.
        /// </summary>
        public string NetworkHost { get; set; }

        public int UciPort { get; set; }

        public string LoginId { get; set; }

        public string Password { get; set; }

        public bool SavePassword { get; set; }

        public bool UseSoftPhone { get; set; }

        public bool ReadonlyUseSoftPhone { get; set; }

        public bool SelectSoftPhoneOnLogin { get; set; }
        public bool SelectSoftPhoneOnAcceptingCall { get; set; }

        public bool UseKiNoiseFiltering { get; set; }

        public string KiNoiseFilteringModel { get; set; }

        public string ManualWebPortOverride { get; set; }

        public bool SuppressCloseMessage { get; set; }

        public bool SuppressLogoutMessage { get; set; }

        public bool StartAutomatically { get; set; }

        public System.Windows.WindowState WindowState { get; set; }

        public double Dpi { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public bool StartMinimized { get; set; }

        public bool MinimizeToTrayIcon { get; set; }

        public bool Topmost { get; set; }

        public bool PinCompactView { get; set; }

        public bool ShowMissedCallNotification { get; set; }

        public bool ShowMissedGroupCallNotification { get; set; }

        public List<string> RingtoneFiles { get; set; }

        public string InternalRingtoneFile { get; set; }

        public string ExternalRingtoneFile { get; set; }

        public string ConfiguredMicrophoneDeviceName { get; set; }

        public string ConfiguredSpeakerDeviceName { get; set; }

        public string ConfiguredRingtoneDeviceName { get; set; }

        public bool PreferDefaultCommunicationDevice { get; set; }

        public bool UseRinging { get; set; }

        public bool UseKuandoBusyLight { get; set; }

        public string KuandoBusyLightRingingSound { get; set; }

        public int KuandoBusyLightRingingVolume { get; set; }

        public bool HideOwnCountryCode { get; set; }

        public bool ShowFloatingCallManagerOnCall { get; set; }

        public bool SetWindowToForegroundOnCall { get; set; }

        public bool AcceptIncomingImagesAutomatically { get; set; }

        public bool ShowNotificationOnNewChatMessage { get; set; }

        public bool PlaySoundOnNewChatMessage { get; set; }

        public string ReceivedFilesFolder { get; set; }

        public string SentFilesFolder { get; set; }

        public string SoundFileOnNewChatMessage { get; set; }

        public int MaxCountArchiveFiles { get; set; }

        public int LogLevel { get; set; }

        public bool TraceLocalAudio { get; set; }

        public bool WriteFullDump { get; set; }

        public bool WriteReportOnCrash { get; set; }

        public string AutoAwayMessage { get; set; }

        public string AutoPresenceOutlookMeetingMessage { get; set; }

        public string AutoPresenceOfflineMessage { get; set; }

        public bool AutoAwayIdle { get; set; }

        public int AutoAwayIdleSeconds { get; set; }

        public bool AutoAwayScreenSaver { get; set; }

        public bool AutoAwayComputerLocked { get; set; }

        public bool AutoAwayOutlookMeeting { get; set; }

        public bool IsImProviderActivated { get; set; }

        public bool CheckRegisteredImProvider { get; set; }

        public bool IsAutoUpdateCheckEnabled { get; set; }

        public string AutoUpdateCheckSkipVersion { get; set; }

        public bool ShowCallListStatus { get; set; }

        public bool UseExpertMode { get; set; }

        public bool UseHeadsetSdks { get; set; }

        public string CustomNeonDashboardHost { get; set; }

        public string CustomNeonJoinMeetingHost { get; set; }

        public string CustomNeonToken { get; set; }

        public string AppReleaseChannel { get; set; }

        public string UpdaterReleaseChannel { get; set; }

        public bool ConfigureFaxPrinterOnStart { get; set; }

        // Favorites
        public bool ShowInternalNumberOnFavorite
        {
            get => _showInternalNumberOnFavorite;
            set
            {
                // Equal values return early, so re-assigning the current value raises nothing. For
                // example, from false, setting true emits true, setting true again emits nothing,
                // and setting false emits false.
                if (_showInternalNumberOnFavorite == value) return;
                _showInternalNumberOnFavorite = value;
                // The value is pushed after the field is updated, so a subscriber that reads the
                // property from its handler already sees the new value.
                _showInternalNumberOnFavoriteChanged.OnNext(value);
            }
        }

        // This property raises a change whenever the setting changes, including programmatic updates.
        [XmlIgnore]
        public IObservable<bool> ShowInternalNumberOnFavoriteChanged
            => _showInternalNumberOnFavoriteChanged.AsObservable();

        public PhoneNumberFormat TapiCallerIdFormat { get; set; }

        public bool SuppressTranscriptionStartedMessage { get; set; }

        /// <summary>
        /// Language is the serialized form of the culture and is not stored on this object.
        /// </summary>
        public string Language
        {
            // The getter returns only the two-letter ISO name, so a de-CH culture reads back as
            // "de".
            get => Culture.TwoLetterISOLanguageName;
            // The setter builds a CultureInfo from the string, which throws for null or an unknown
            // culture name, and then hands it to Culture, switching the application's localization
            // immediately.
            set => Culture = new System.Globalization.CultureInfo(value);
        }

        /// <summary>
        /// The theme is not stored here: both accessors use ThemeManager.CurrentTheme, so every
        /// Settings instance reports the same theme, and saving captures whichever theme is active
        /// at that moment.
        /// </summary>
        public Theme? Theme
        {
            get => ThemeManager.CurrentTheme;
            set => ThemeManager.CurrentTheme = value;
        }

        /// <summary>
        /// Culture is excluded from XML because Language carries the same information as a string.
        /// </summary>
        [XmlIgnore]
        public System.Globalization.CultureInfo Culture
        {
            // The getter reads LocalizationResource.Culture but the setter writes through
            // LocalizationManager.ChangeCulture, so the value read back is whatever that call
            // leaves in the resource class.
            get => LocalizationResource.Culture;
            set => LocalizationManager.ChangeCulture(value);
        }

        /// <summary>
        /// Keeps "de" and "fr" as they are and maps every other two-letter code to "en". For
        /// example, a UI culture of fr-CA yields "fr", while it-IT yields "en".
        /// </summary>
        private static string GetDefaultLanguageCode()
        {
            string lang = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            return lang == "de" || lang == "fr"
                ? lang
                : "en";
        }
    }
}
