/*
 * Connects app-wide service events to UI reactions for the lifetime of the instance. The
 * constructor resolves every service it is not given from the Splat locator and subscribes to four
 * streams: connection loss closes chat dialogs, queued faxes open a send-fax dialog, related-chat
 * requests open a chat conversation, and each newly added inbound chat message may trigger a
 * sound, a toast and an inbox notification. Messages notify only when unseen, newer than the
 * process start and not already on screen. Dispose ends the stored subscriptions and the current
 * fax dialog model.
 */
using DynamicData;
using NLog;
using Splat;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Models.Various;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Chat.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.Models.Notifications;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Status;
using CYTEREN.UI.Services.Toasts;
using CYTEREN.UI.Services.Toasts.Models;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.SendFax;
using CYTEREN.UI.ViewModels.Widgets.Chat;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.UI.Views.Dialogs.Base;
using CYTEREN.Utils;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using WorkspaceFrameContentType = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType;
using IDialogService = CYTEREN.UI.Services.Interfaces.IDialogService;
using NativeUtils = CYTEREN.Utils.NativeUtils;
using NLogConfigurator = SolvaRia.Utils.Utils.NLogConfigurator;
using ProcessUtils = CYTEREN.Utils.ProcessUtils;
using WindowHelper = CYTEREN.UI.Helper.WindowHelper;

namespace CYTEREN.UI
{
    public sealed partial class GlobalServiceHandler : IDisposable
    {
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

        /// <summary>
        /// Captured once in the constructor; IsNotifyUserRequired drops any message stamped at or
        /// before this moment.
        /// </summary>
        private readonly DateTime _processStartTime;

        private readonly IUciConnectionService _uciConnectionService;
        private readonly IImProviderService _imProviderService;
        private readonly IDialogService _dialogService;
        private readonly IToastService _toastService;
        private readonly INotificationService _notificationService;
        private readonly IWorkspaceService _workspaceService;
        private readonly IAudioPlayerService _audioPlayerService;
        private readonly IStatusService _statusService;
        private readonly IChatConversationFactory _chatConversationFactory;

        /// <summary>
        /// Handles kept so Dispose can end the subscriptions; the fax and chat ones stay null when
        /// their service resolves to null, which is why Dispose uses null-conditional calls.
        /// </summary>
        private readonly IDisposable _uciConnectedChangedSubscribe;
        private readonly IDisposable _openSendFaxDialogSubscribe;
        private readonly IDisposable _showRelatedChatSubscribe;
        private readonly IDisposable _notifyUserSubscribe;

        /// <summary>
        /// The send-fax model currently shown, replaced for each queued fax and cleaned up when the
        /// queue reports null.
        /// </summary>
        private SendFaxViewModel _sendFaxInstance;

        #region Public Methods

        public GlobalServiceHandler(
            IUciConnectionService uciConnectionService = null,
            IFaxQueueService faxQueueService = null,
            IImProviderService imProviderService = null,
            IChatService chatService = null,
            IDialogService dialogService = null,
            IToastService toastService = null,
            INotificationService notificationService = null,
            IWorkspaceService workspaceService = null,
            IAudioPlayerService audioPlayerService = null,
            IStatusService statusService = null,
            IChatConversationFactory chatConversationFactory = null)
        {
            // get services
            _uciConnectionService = uciConnectionService ?? Locator.Current.GetService<IUciConnectionService>();
            _imProviderService = imProviderService ?? Locator.Current.GetService<IImProviderService>();
            _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
            _toastService = toastService ?? Locator.Current.GetService<IToastService>();
            _notificationService = notificationService ?? Locator.Current.GetService<INotificationService>();
            _workspaceService = workspaceService ?? Locator.Current.GetService<IWorkspaceService>();
            _audioPlayerService = audioPlayerService ?? Locator.Current.GetService<IAudioPlayerService>();
            _statusService = statusService ?? Locator.Current.GetService<IStatusService>();
            _chatConversationFactory = chatConversationFactory ?? Locator.Current.GetService<IChatConversationFactory>();
            // These two services are needed only to subscribe here, so they are kept as locals
            // instead of fields.
            faxQueueService ??= Locator.Current.GetService<IFaxQueueService>();
            chatService ??= Locator.Current.GetService<IChatService>();

            // store process start time
            _processStartTime = ProcessUtils.GetProcessStartTime();

            // subscribe to events
            _uciConnectedChangedSubscribe = _uciConnectionService.IsUciConnectedChanged.Subscribe(OnUciConnectedChanged);
            _openSendFaxDialogSubscribe = faxQueueService?.NextQueuedFaxToSendChanged.Subscribe(OpenSendFaxDialog);
            _showRelatedChatSubscribe = _imProviderService.ShowRelatedChatChanged.Subscribe(ShowRelatedChat);
            // Nested DynamicData stream: for every chat session added, its message list is
            // connected and each added message is passed to IsNotifyUserRequired; the inner
            // subscription is not stored, so disposing _notifyUserSubscribe ends only the outer
            // stream.
            _notifyUserSubscribe = chatService?.ConnectPeer2PeerChatSessions().OnItemAdded(x => { x.Connect().OnItemAdded(IsNotifyUserRequired).Subscribe(); }).Subscribe();

            // clear notification inbox and stop flashing as soon nothing is new left
            _notificationService.NotificationCounterChanged.Skip(1).Where(x => x == 0).Subscribe(_ => WindowUtils.TryStopFlashWindow(WindowHelper.MainWindowHandle));
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Forwards every connection change to the IM provider, and on disconnect also removes all
        /// open chat conversation dialogs.
        /// </summary>
        private void OnUciConnectedChanged(bool isUciConnected)
        {
            UpdateImProviderConnectionState(isUciConnected);
            if (!isUciConnected)
            {
                CloseChatConversations();
            }
        }

        private void CloseChatConversations()
        {
            _dialogService.Remove<ChatConversationViewModel>();
        }

        /// <summary>
        /// Async void because it is an Rx subscriber; a null fax from the queue means nothing is
        /// pending, so the previous dialog is cleaned up and the field cleared.
        /// </summary>
        private async void OpenSendFaxDialog(QueuedFax queuedFax)
        {
            // cleanup old dialog when null was returned
            if (queuedFax == null)
            {
                _sendFaxInstance?.CleanUpDialog();
                _sendFaxInstance = null;
                return;
            }

            _sendFaxInstance = new SendFaxViewModel(queuedFax);
            _dialogService.TryOpen(_sendFaxInstance, true, null, null, true, false);

            // send fax if fax number is available
            if (!string.IsNullOrEmpty(queuedFax.FaxNumber))
            {
                await _sendFaxInstance.SendAsync();
            }
        }

        /// <summary>
        /// The conversation model is built asynchronously and the dialog opened in the callback,
        /// under the same jabberId that GetView later looks up in IsChatConversationVisible.
        /// </summary>
        private void ShowRelatedChat(string jabberId)
        {
            _chatConversationFactory.CreateAsync(jabberId).Await(chatConversationViewModel =>
            {
                _dialogService.TryOpen(chatConversationViewModel, false, jabberId, null, false, true);
            });
        }

        /// <summary>
        /// Filters in order: outbound, seen, then old messages. For example, with the process
        /// started at 10:00, an unseen inbound message stamped 09:58 (history loaded at startup)
        /// returns here, while one stamped 10:05 reaches NotifyUser.
        /// </summary>
        private void IsNotifyUserRequired(ChatMessage chatMessage)
        {
            // return when sent by ourselves
            if (chatMessage.Outbound)
            {
                return;
            }

            // return when already seen
            if (chatMessage.Seen)
            {
                return;
            }

            // for new received messages only
            if (chatMessage.Timestamp <= _processStartTime)
            {
                return;
            }

            NotifyUser(chatMessage);
        }

        /// <summary>
        /// The sound depends only on its setting and plays even when the chat is visible; toast and
        /// inbox entry also need their setting and require that neither the conversation dialog nor
        /// the workspace chat shows this peer.
        /// </summary>
        private void NotifyUser(ChatMessage chatMessage)
        {
            if (SettingsManager.Settings.PlaySoundOnNewChatMessage)
            {
                _audioPlayerService.PlayAsync(SettingsManager.Settings.SoundFileOnNewChatMessage);
            }

            if (!SettingsManager.Settings.ShowNotificationOnNewChatMessage)
            {
                return;
            }

            // return when chat conversation or chat content visible
            if (IsChatConversationVisible(chatMessage.PeerJabberId) || IsChatContentVisible(chatMessage.PeerJabberId))
            {
                return;
            }

            var data = new Dictionary<string, string>
            {
                { "name", chatMessage.DisplayName },
                { "messageText", chatMessage.MessageText },
                { "jabberId", chatMessage.PeerJabberId }
            };

            // toast notification
            _toastService?.TriggerToastNotification(_statusService.IsWindowsSessionLocked ? ToastType.NewChatMessageRestricted : ToastType.NewChatMessage, data);
            _notificationService?.AddNotification(new ChatMessageNotification(chatMessage));
        }

        private bool IsChatConversationVisible(string jabberId)
        {
            IDialogView dialogView = _dialogService.GetView<ChatConversationViewModel>(jabberId);

            // IsActive is read through DispatcherUtils.Invoke because this check can run off the
            // UI thread while the dialog view belongs to it; a missing view counts as not visible.
            return dialogView != null && DispatcherUtils.Invoke(() => dialogView.IsActive);
        }

        /// <summary>
        /// True only when the application is focused, the selected workspace has chat content and
        /// that content's selected session has the same peer; a null workspace or null selected
        /// session makes it false.
        /// </summary>
        private bool IsChatContentVisible(string jabberId)
        {
            // return when whole application window not focused
            if (!NativeUtils.IsApplicationActivated())
            {
                return false;
            }

            ChatViewModel chatViewModel = _workspaceService.SelectedWorkspace?.GetContent<ChatViewModel>(WorkspaceFrameContentType.Chat);

            // return when chat content view not active
            if (chatViewModel == null)
            {
                return false;
            }

            // return when the visible jabber id does not match
            if (chatViewModel.SelectedChatSessionFieldViewModel?.PeerJabberId != jabberId)
            {
                return false;
            }

            return true;
        }

        #endregion Private Methods

        #region IDisposable

        /// <summary>
        /// Ends the stored subscriptions first so no late event can recreate the fax model, then
        /// disposes the current one.
        /// </summary>
        public void Dispose()
        {
            // dispose event handler
            _uciConnectedChangedSubscribe?.Dispose();
            _openSendFaxDialogSubscribe?.Dispose();
            _showRelatedChatSubscribe?.Dispose();
            _notifyUserSubscribe?.Dispose();

            _sendFaxInstance?.Dispose();
        }

        #endregion IDisposable
    }
}
