/*
 * Defines the user settings the UI reads and writes: server connection and login, soft-phone use,
 * window placement and behavior, audio devices and ringtones, notifications, chat file folders,
 * logging, automatic presence, update channels and appearance. Every member is a read-write
 * property except ShowInternalNumberOnFavoriteChanged, which is an observable for reacting to that
 * one setting.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CYTEREN.Domain.Services.Call.Phone.Models;
using PhoneNumberFormat = CYTEREN.Domain.Services.Call.Phone.Models.PhoneNumberFormat;
using System.Globalization;

namespace CYTEREN.UI.Models
{
    public interface ISettings
    {
        string NetworkHost { get; set; }
        int UciPort { get; set; }
        string LoginId { get; set; }
        string Password { get; set; }
        bool SavePassword { get; set; }
        bool UseSoftPhone { get; set; }
        bool SelectSoftPhoneOnLogin { get; set; }
        bool SelectSoftPhoneOnAcceptingCall { get; set; }

        bool ReadonlyUseSoftPhone { get; set; }
        string ManualWebPortOverride { get; set; }
        bool UseKiNoiseFiltering { get; set; }
        string KiNoiseFilteringModel { get; set; }
        bool SuppressCloseMessage { get; set; }
        bool SuppressLogoutMessage { get; set; }
        bool StartAutomatically { get; set; }
        /// <summary>
        /// WindowState is the WPF enum, and the five doubles after it hold the DPI and the window
        /// height, width, left and top.
        /// </summary>
        WindowState WindowState { get; set; }
        double Dpi { get; set; }
        double Height { get; set; }
        double Width { get; set; }
        double Left { get; set; }
        double Top { get; set; }
        bool StartMinimized { get; set; }
        bool MinimizeToTrayIcon { get; set; }
        bool Topmost { get; set; }
        bool PinCompactView { get; set; }
        bool ShowMissedCallNotification { get; set; }
        bool ShowMissedGroupCallNotification { get; set; }
        /// <summary>
        /// RingtoneFiles is a List&lt;string&gt;, so callers can add or remove entries in place
        /// without ever calling the setter; only assigning a new list goes through it.
        /// </summary>
        List<string> RingtoneFiles { get; set; }
        string InternalRingtoneFile { get; set; }
        string ExternalRingtoneFile { get; set; }
        string ConfiguredMicrophoneDeviceName { get; set; }
        string ConfiguredSpeakerDeviceName { get; set; }
        string ConfiguredRingtoneDeviceName { get; set; }
        bool PreferDefaultCommunicationDevice { get; set; }
        bool UseRinging { get; set; }
        bool UseKuandoBusyLight { get; set; }
        string KuandoBusyLightRingingSound { get; set; }
        /// <summary>
        /// The volume is a plain int, and this type states no range for it.
        /// </summary>
        int KuandoBusyLightRingingVolume { get; set; }
        bool HideOwnCountryCode { get; set; }
        bool ShowFloatingCallManagerOnCall { get; set; }
        bool SetWindowToForegroundOnCall { get; set; }
        bool AcceptIncomingImagesAutomatically { get; set; }
        bool ShowNotificationOnNewChatMessage { get; set; }
        bool PlaySoundOnNewChatMessage { get; set; }
        string ReceivedFilesFolder { get; set; }
        string SentFilesFolder { get; set; }
        string SoundFileOnNewChatMessage { get; set; }
        /// <summary>
        /// The int settings here allow zero or negative values; nothing in this interface rules
        /// them out.
        /// </summary>
        int MaxCountArchiveFiles { get; set; }
        /// <summary>
        /// LogLevel is an int rather than an enum, so its valid levels are not fixed by this type.
        /// </summary>
        int LogLevel { get; set; }
        bool TraceLocalAudio { get; set; }
        bool WriteFullDump { get; set; }
        bool WriteReportOnCrash { get; set; }
        string AutoAwayMessage { get; set; }
        string AutoPresenceOutlookMeetingMessage { get; set; }
        string AutoPresenceOfflineMessage { get; set; }
        bool AutoAwayIdle { get; set; }
        int AutoAwayIdleSeconds { get; set; }
        bool AutoAwayScreenSaver { get; set; }
        bool AutoAwayComputerLocked { get; set; }
        bool AutoAwayOutlookMeeting { get; set; }
        bool IsImProviderActivated { get; set; }
        bool CheckRegisteredImProvider { get; set; }
        bool IsAutoUpdateCheckEnabled { get; set; }
        string AutoUpdateCheckSkipVersion { get; set; }
        bool ShowCallListStatus { get; set; }
        bool UseExpertMode { get; set; }
        bool UseHeadsetSdks { get; set; }
        string CustomNeonDashboardHost { get; set; }
        string CustomNeonJoinMeetingHost { get; set; }
        string CustomNeonToken { get; set; }
        string AppReleaseChannel { get; set; }
        string UpdaterReleaseChannel { get; set; }
        bool ConfigureFaxPrinterOnStart { get; set; }
        bool ShowInternalNumberOnFavorite { get; set; }
        /// <summary>
        /// This is the only setting with a change stream; no other property here offers a change
        /// notification.
        /// </summary>
        IObservable<bool> ShowInternalNumberOnFavoriteChanged { get; }
        /// <summary>
        /// PhoneNumberFormat resolves through the alias in the usings to the domain type, which
        /// keeps the name unambiguous.
        /// </summary>
        PhoneNumberFormat TapiCallerIdFormat { get; set; }
        /// <summary>
        /// Theme is nullable, so null is a possible value besides Dark and Light; Culture and
        /// Language are two separate properties.
        /// </summary>
        Theme? Theme { get; set; }
        CultureInfo Culture { get; set; }
        bool SuppressTranscriptionStartedMessage { get; set; }
        string Language { get; set; }
    }
}
