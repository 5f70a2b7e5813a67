using System;
using System.Threading.Tasks;
using Microsoft.Toolkit.Uwp.Notifications;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Transcription.Models;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Services.Avatars;
using CYTEREN.UI.Services.Toasts.Models;
using CYTEREN.UI.Services.Windows;
using CYTEREN.UI.Utils;
using CYTEREN.UI.Various;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Services.Toasts
{
    /// <summary>
    /// If the notifier cannot be created, every show and remove call silently does nothing.
    /// </summary>
    public class ToastService : IToastService
    {
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        /// <summary>
        /// Upper limit for message, subtitle and error texts, applied with ClipString.
        /// </summary>
        private const int MaxTextContentLength = 200;
        /// <summary>
        /// Argument names written into the toasts. Any code that reads activation arguments must
        /// use the same strings.
        /// </summary>
        public const string TranscriptionSessionIdKey = "aiSessionId";
        public const string UpdateKey = "update";
        public const string PermissionChangedKey = "permissionChanged";
        public const string JabberIdKey = "jabberId";
        public const string CallGroupIdKey = "groupId";
        public const string CallParticipantIdKey = "participantId";
        public const string NeonUuidKey = "uuid";
        public const string SendChatMessageKey = "send";
        private readonly IOneHubUserService _oneHubUserService;
        private readonly IAvatarService _avatarService;
        private readonly IWindowInteropService _windowInteropService;
        private readonly ToastNotifierCompat _toastNotificator;

        /// <summary>
        /// Service used to create toast notifications
        /// </summary>
        public ToastService(
            IOneHubUserService oneHubUserService = null, 
            IAvatarService avatarService = null,
            IWindowInteropService windowInteropService = null)
        {
            _oneHubUserService = ValidateUtils.EnsureService(oneHubUserService);
            _avatarService = ValidateUtils.EnsureService(avatarService);
            _windowInteropService = ValidateUtils.EnsureService(windowInteropService);
            
            // Creating the notifier can throw on systems without toast support. The field then
            // stays null, and the null checks below turn later calls into no-ops.
            try
            {
                _toastNotificator = ToastNotificationManagerCompat.CreateToastNotifier();
            }
            catch (Exception exception)
            {
                _logger.Error(exception, $"Toast service can not be used due:");
            }
        }

        /// <summary>
        /// Show toast for a neon call.
        /// </summary>
        public void ShowNeonCallToast(string uuid, string name)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                return;
            }
            _logger.Debug($@"Arguments of toast notification:
uuid {uuid}, 
name {name} ");
            // IncomingCall scenario with three buttons. Each button carries its action under the
            // literal key "ToastNeonCallAction".
            var toastContentBuilder = new ToastContentBuilder()
                .SetToastScenario(ToastScenario.IncomingCall)
                .AddArgument(nameof(ToastType), ToastType.Neon)
                .AddArgument(NeonUuidKey, uuid)
                .AddText(string.Format(Localization.LocalizationResource.NeonCallToastText, name))
                .AddButton(new ToastButton()
                    .SetContent(Localization.LocalizationResource.NeonCallToastAcceptWithoutCamera)
                    .AddArgument("ToastNeonCallAction", "AcceptWithoutCamera")
                    .SetBackgroundActivation())
                .AddButton(new ToastButton()
                    .SetContent(Localization.LocalizationResource.CommonDecline)
                    .AddArgument("ToastNeonCallAction", "Decline")
                    .SetBackgroundActivation())
                .AddButton(new ToastButton()
                    .SetContent(Localization.LocalizationResource.NeonCallToastAcceptWithCamera)
                    .AddArgument("ToastNeonCallAction", "AcceptWithCamera")
                    .SetBackgroundActivation());
            // Create an own toast, since a call can produce a lot of toasts.
            // if the user dismisses a toast for a single event, all other toasts for the neon call will be lost.
            ShowToastNotification(toastContentBuilder, uuid);
        }
        
        /// <summary>
        /// Show toast for an incoming call
        /// </summary>
        public async Task ShowCallToastAsync(string groupId, string participantId, string userId, string name, string phoneNumber, string avatarHash, bool isSoftPhoneEnabled)
        {
            if (string.IsNullOrEmpty(groupId))
            {
                return;
            }
            if (string.IsNullOrEmpty(participantId))
            {
                return;
            }
            // No call toast is shown while the application window is activated.
            if (_windowInteropService.IsApplicationActivated())
            {
                return;
            }
            _logger.Debug($@"Arguments of toast notification:
groupId {groupId}, 
participantId {participantId},
userId {userId},
name {name}
phoneNumber {phoneNumber}
avatarHash {avatarHash}
isUseSoftPhone {isSoftPhoneEnabled}");
            var toastContentBuilder = new ToastContentBuilder()
                .AddArgument(nameof(ToastType), ToastType.Call)
                .AddArgument(CallGroupIdKey, groupId)
                .AddArgument(CallParticipantIdKey, participantId)
                .SetToastDuration(ToastDuration.Long)
                .AddText(Localization.LocalizationResource.EnumUciCallStateIncoming, AdaptiveTextStyle.Title)
                .AddText(name, AdaptiveTextStyle.Subtitle)
                .AddText(phoneNumber, AdaptiveTextStyle.Subtitle);

            // When neither applies, only Decline is offered.
            if (isSoftPhoneEnabled || RdpUtils.IsRunningOnTerminalServer())
            {
                // The RDP-Client does not offer a SIP interface, hence "Answer" is also always shown when connected to a terminal server.
                toastContentBuilder
                    .AddButton(GetCallToastButton(Localization.LocalizationResource.CommonAccept, "telephone_accept.png", ToastCallAction.Answer))
                    .AddButton(GetCallToastButton(Localization.LocalizationResource.CommonDecline, "telephone_hangup.png", ToastCallAction.Decline));
            }
            else
            {
                toastContentBuilder.AddButton(GetCallToastButton(Localization.LocalizationResource.CommonDecline, "telephone_hangup.png", ToastCallAction.Decline));
            }
            // Awaits the avatar, which may involve a server fetch, before the toast is shown.
            toastContentBuilder = await TryAddAppLogo(toastContentBuilder, userId, avatarHash);
            // Tagged with groupId, so the missed-call toast for the same call replaces this one.
            ShowToastNotification(toastContentBuilder, groupId);
        }

        /// <summary>
        /// Show toast for a missed call
        /// </summary>
        public async Task ShowCallMissedToastAsync(string groupId, string name, string phoneNumber, string userId, string avatarHash)
        {
            if (string.IsNullOrEmpty(groupId))
            {
                return;
            }
            if (_windowInteropService.IsApplicationActivated())
            {
                return;
            }
            _logger.Debug($@"Arguments of toast notification:
groupId {groupId}, 
name {name}
phoneNumber {phoneNumber}
avatarHash {avatarHash}");
            var toastContentBuilder = await TryAddAppLogo(new ToastContentBuilder()
                .AddArgument(nameof(ToastType), ToastType.CallMissed)
                .AddText(Localization.LocalizationResource.CallListCallMissedInbound, AdaptiveTextStyle.Title)
                .AddText(name, AdaptiveTextStyle.Subtitle)
                .AddText(phoneNumber, AdaptiveTextStyle.Subtitle), userId, avatarHash);
            ShowToastNotification(toastContentBuilder, groupId);
        }

        /// <summary>
        /// Show toast for a chat message
        /// </summary>
        public void ShowChatMessageToast(string name, string jabberId, string message, bool showInputField = false, bool suppressPopup = false)
        {

            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (string.IsNullOrEmpty(jabberId))
            {
                return;
            }
            _logger.Debug($@"Arguments of toast notification:
name {name}
jabberId {jabberId}");
            ToastContentBuilder toastContentBuilder;
            // With no message, only the sender name is shown.
            if (string.IsNullOrEmpty(message))
            {
                toastContentBuilder = new ToastContentBuilder()
                    .AddArgument(nameof(ToastType), ToastType.ChatMessage)
                    .AddArgument(JabberIdKey, jabberId)
                    .AddText(name, AdaptiveTextStyle.Title)
                    .SetBackgroundActivation();
            }
            else if (showInputField)
            {
                // The text box id "tbMessage" must match both SetTextBoxId and the value of the
                // send argument.
                toastContentBuilder = new ToastContentBuilder()
                    .AddArgument(nameof(ToastType), ToastType.ChatMessage)
                    .AddArgument(JabberIdKey, jabberId)
                    .AddText(name, AdaptiveTextStyle.Title)
                    .AddText(message.ClipString(MaxTextContentLength), AdaptiveTextStyle.Subtitle)
                    .AddInputTextBox("tbMessage", Localization.LocalizationResource.ChatWriteMessage)
                    .AddButton(new ToastButton()
                        .AddArgument(SendChatMessageKey, "tbMessage")
                        .SetContent(Localization.LocalizationResource.ButtonSend)
                        .SetTextBoxId("tbMessage")
                        .SetBackgroundActivation())
                    .SetBackgroundActivation();
            }
            else
            {
                toastContentBuilder = new ToastContentBuilder()
                    .AddArgument(nameof(ToastType), ToastType.ChatMessage)
                    .AddArgument(JabberIdKey, jabberId)
                    .AddText(name, AdaptiveTextStyle.Title)
                    .AddText(message.ClipString(MaxTextContentLength), AdaptiveTextStyle.Subtitle)
                    .SetBackgroundActivation();
            }
            // Tagged with jabberId, so a newer message from the same contact replaces the earlier
            // toast. With suppressPopup, the toast goes only to the notification center.
            ShowToastNotification(toastContentBuilder, jabberId, suppressPopup);
        }

        public void ShowCallTranscriptionToast(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                return;
            }
            _logger.Debug($@"Arguments of toast notification:
aiSessionId {sessionId}");
            var toastContentBuilder = new ToastContentBuilder()
                .AddArgument(nameof(ToastType), ToastType.CallTranscription)
                .AddArgument(TranscriptionSessionIdKey, sessionId)
                .AddText(Localization.LocalizationResource.CallTranscriptionNotice, AdaptiveTextStyle.Title);
            ShowToastNotification(toastContentBuilder, sessionId);
        }

        public void ShowCallTranscriptionReadyToast(OneHubTranscriptionContent content)
        {
            var sessionId = content.SessionId;
            if (string.IsNullOrEmpty(sessionId))
            {
                return;
            }

            var subtitle = content.Title;
            _logger.Debug($@"Arguments of toast notification:
aiSessionId {sessionId}
subtitle {subtitle}");
            // Uses the same tag as the transcription notice, so this toast replaces it.
            var toastContentBuilder = new ToastContentBuilder()
                .AddArgument(nameof(ToastType), ToastType.CallTranscription)
                .AddArgument(TranscriptionSessionIdKey, sessionId)
                .AddText(Localization.LocalizationResource.CallTranscriptionReady, AdaptiveTextStyle.Title)
                .AddText(subtitle.ClipString(MaxTextContentLength), AdaptiveTextStyle.Subtitle)
                .SetBackgroundActivation();
            ShowToastNotification(toastContentBuilder, sessionId);
        }

        public void ShowCallOnChosenPhoneFailedToast(string phoneId)
        {
            var title = string.Format(Localization.LocalizationResource.ErrorCallFailedOnGivenPhone, PhoneUtils.GetFriendlyPhoneId(phoneId));
            _logger.Debug($@"Arguments of toast notification:
phoneId {phoneId}");
            var toastContentBuilder = new ToastContentBuilder()
                .AddArgument(nameof(ToastType), ToastType.CallOnChosenPhoneFailed)
                .AddText(Localization.LocalizationResource.ErrorCallFailed, AdaptiveTextStyle.Title)
                .AddText(title.ClipString(MaxTextContentLength), AdaptiveTextStyle.Subtitle)
                .SetBackgroundActivation();
            // Tagged with phoneId, so a repeat failure for the same phone replaces the earlier
            // toast.
            ShowToastNotification(toastContentBuilder, phoneId);
        }

        /// <summary>
        /// Show toast that an update is available
        /// </summary>
        public void ShowUpdateAvailableToast(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                return;
            }
            _logger.Debug($@"Arguments of toast notification:
title {title}");
            var toastContentBuilder = new ToastContentBuilder()
                .AddArgument(nameof(ToastType), ToastType.Update)
                .AddText(Localization.LocalizationResource.AboutUpdateAvailable, AdaptiveTextStyle.Title)
                .AddText(title, AdaptiveTextStyle.Subtitle);
            // A fixed tag keeps only one update toast at a time.
            ShowToastNotification(toastContentBuilder, UpdateKey);
        }

        /// <summary>
        /// Show toast that permission has changed
        /// </summary>
        public void ShowPermissionChangedToast(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            _logger.Debug($@"Arguments of toast notification:
text {text}");
            var toastContentBuilder = new ToastContentBuilder()
                .AddArgument(nameof(ToastType), ToastType.PermissionChanged)
                .AddText(Localization.LocalizationResource.CommonPermissionChanged, AdaptiveTextStyle.Title)
                .AddText(text, AdaptiveTextStyle.Subtitle);
            ShowToastNotification(toastContentBuilder, PermissionChangedKey);
        }

        /// <summary>
        /// Remove active notifications for a passed tag
        /// </summary>
        public void RemoveNotifications(string tag)
        {
            // Without a notifier nothing can have been shown, so there is nothing to remove.
            if (_toastNotificator == null)
            {
                return;
            }
            try
            {
                ToastNotificationManagerCompat.History.Remove(tag);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>
        /// Returns a <see cref="ToastButton"/> to be used for a call toast.
        /// </summary>
        /// <param name="content">Text that would be displayed on the button</param>
        /// <param name="imageName">Name of the file/image of the icon to be displayed on the button 
        /// (this name should be same as the file name on the disk, 
        /// for example, for the cross icon with name telephone_hangup.png images/telephone_hangup.png)</param>
        /// <param name="toastCallAction">The action associated with the button</param>
        /// <returns></returns>
        private ToastButton GetCallToastButton(string content, string imageName, ToastCallAction toastCallAction)
        {
            return new ToastButton()
                .SetContent(content)
                .SetImageUri(ImageManager.GetLocalImageUri(imageName))
                .AddArgument(nameof(ToastCallAction), toastCallAction)
                .SetBackgroundActivation();
        }

        /// <summary>
        /// Adds the app logo to the toast. An app logo that is not a square will be cropped to a circle.
        /// The creation of a circular avatar proved to be miserably slow. It can take over 200 milliseconds for some avatars!
        /// The avatar of the user might not be available yet (null/empty) or might not have been part of the
        /// service cache yet, hence it is saved temporarily while running this method to display an """avatar"""
        /// the next time the toast is shown.
        /// </summary>
        /// <param name="toastContentBuilder"></param>
        /// <param name="avatarHash"></param>
        /// <returns></returns>
        private async Task<ToastContentBuilder> TryAddAppLogo(ToastContentBuilder toastContentBuilder, string userId, string avatarHash)
        {
            // Default 
            var avatarUri = ImageManager.GetLocalImageUri("avatar.png");

            // Eventhough the AvatarService seems to be a caching service,
            // there is an edge case why we might want
            // to save the avatar ourselves.
            // If this avatar is new, there is a delay between the service
            // fetching the actual avatar from the server and the toast being called.
            // Hence this code tries to get the avatar itself.
            // If it is not on the disk but on the service, it is returned from cache (very fast).
            // If it is not on the cache, it is fetched from the server and returned.
            // If any of these steps goes wrong and nothing is returned,
            // the current call fails in display the avatar. But the next time it should work,
            // given the passed avatar is valid.
            if (_avatarService.TryGet(avatarHash, out var avatar))
            {
                // A cached avatar is used directly, with no server call.
                avatarUri = new Uri(avatar.Path);
            }
            else
            {
                // Fetching needs both ids. Otherwise the default avatar.png stays.
                if (!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(avatarHash))
                {
                    try
                    {
                        var avatarBytes = await _oneHubUserService.GetAvatarAsync(userId);
                        avatar = await _avatarService.AddAsync(avatarHash, avatarBytes);
                        // AddAsync may return null; the default avatar is kept then.
                        if (avatar != null)
                        {
                            avatarUri = new Uri(avatar.Path);
                        }
                    }
                    catch (Exception exception)
                    {
                        _logger.Error(exception, "Could not get avatar for app logo");
                    }
                }
            }

            _logger.Debug($"Avatar-Uri for app logo: {avatarUri}");
            if (avatarUri != null)
            {
                toastContentBuilder.AddAppLogoOverride(avatarUri, hintCrop: ToastGenericAppLogoCrop.Circle);
            }
            return toastContentBuilder;
        }

        /// <summary>
        /// Show toast notification
        /// </summary>
        private void ShowToastNotification(ToastContentBuilder toastContentBuilder, string tag, bool suppressPopup = false)
        {
            if (_toastNotificator == null)
            {
                return;
            }

            try
            {
                _logger.Info("Show toast notification");
                // The builder's XML becomes a Windows ToastNotification. Show can throw where
                // toasts are unsupported, and the exception is only logged.
                _toastNotificator.Show(new global::Windows.UI.Notifications.ToastNotification(toastContentBuilder.GetXml())
                {
                    Tag = tag,
                    SuppressPopup = suppressPopup
                });
            }
            catch (Exception exception)
            {
                _logger.Error(exception, $"Could not show toast notification. Possibly not supported by {Environment.OSVersion}");
            }
        }
    }
}
