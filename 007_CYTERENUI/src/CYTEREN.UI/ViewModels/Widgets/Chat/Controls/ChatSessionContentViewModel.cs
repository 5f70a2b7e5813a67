/*
 * Drives the content area of one chat session: the message box, sending text and files, loading
 * history, calling, emailing and hiding the session. Services come from constructor arguments or
 * else from Splat's Locator. Command availability is built from observables. Peer-only commands
 * get a constant from _isPeerChatSession. Attachments need a peer that is not offline plus the
 * send-file permission, which is tracked from PermissionChanged and seeded with its current value.
 * Files picked in the dialog or pasted from the clipboard both go through a preview dialog, and
 * only a confirmed preview sends the file. Dispose ends the constructor's subscriptions and then
 * the commands.
 */
using Microsoft.Win32;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Common.Utils;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Controls
{
    public class ChatSessionContentViewModel : DisposableReactiveObject
    {
        private readonly IOneHubMeService _oneHubMeService;
        private readonly IPhoneService _phoneService;
        private readonly INotificationService _notificationService;
        private readonly IDialogService _dialogService;

        private bool _disposed;
        /// <summary>
        /// Groups the three subscriptions made in the constructor so Dispose can end them together.
        /// </summary>
        private readonly IDisposable _cleanUp;
        /// <summary>
        /// Fixed at construction from IsMultiUserChat, so later changes to that flag are not seen
        /// by the commands that use it.
        /// </summary>
        private readonly bool _isPeerChatSession;

        /// <summary>
        /// Sending is enabled only while this is non-empty, and it is cleared only after a
        /// successful send.
        /// </summary>
        [Reactive] public string MessageToSend { get; set; }
        /// <summary>
        /// Gates CommandLoadChatMessages and is overwritten with each load result, so a load that
        /// returns false disables further loads.
        /// </summary>
        [Reactive] public bool HasLoadedMessages { get; set; }
        [ObservableAsProperty] public bool IsInstantMessagingSendFileGranted { get; }
        public ChatSessionFieldViewModel ChatSessionFieldViewModel { get; }
        public ReactiveCommand<Unit, Unit> CommandPlaceCall { get; }
        public ReactiveCommand<Unit, Unit> CommandSendEmail { get; }
        public ReactiveCommand<Unit, Unit> CommandHideChatSession { get; }
        public ReactiveCommand<Unit, string> CommandOpenSendAttachmentsDialog { get; }
        public ReactiveCommand<object, Unit> CommandOpenClipboardSendFilePreview { get; }
        public ReactiveCommand<Unit, Unit> CommandSendMessage { get; }
        public ReactiveCommand<Unit, bool> CommandLoadChatMessages { get; }
        public ReactiveCommand<Unit, Unit> CommandUpdateSeenMessages { get; }

        /// <summary>
        /// Each service left null is resolved from Locator.Current, and a null scheduler falls back
        /// to RxApp.MainThreadScheduler for the permission and presence observables.
        /// </summary>
        public ChatSessionContentViewModel(ChatSessionFieldViewModel chatSessionFieldViewModel,
            IOneHubMeService oneHubMeService = null,
            IPhoneService phoneService = null,
            INotificationService notificationService = null,
            IDialogService dialogService = null,
            IScheduler scheduler = null)
        {
            _oneHubMeService = oneHubMeService ?? Locator.Current.GetService<IOneHubMeService>();
            _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
            _notificationService = notificationService ?? Locator.Current.GetService<INotificationService>();
            _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

            ChatSessionFieldViewModel = chatSessionFieldViewModel;
            // Starts true so the first history load is allowed.
            HasLoadedMessages = true;
            _isPeerChatSession = !ChatSessionFieldViewModel.IsMultiUserChat;

            // Keeps only events for the "instant_messaging_send_file" permission. StartWith seeds
            // the property with the current grant state, so it has a value before any change event
            // arrives.
            IDisposable permissionChangedSubscribe = _oneHubMeService.PermissionChanged.Where(permission => permission.Name == "instant_messaging_send_file")
                .Select(permission => permission.Granted)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .StartWith(HasInstantMessagingSendFilePermission())
                .ToPropertyEx(this, x => x.IsInstantMessagingSendFileGranted);

            IObservable<bool> canSendEmail = this.WhenAnyValue(x => x.ChatSessionFieldViewModel.EntityStatus)
                .Select(x => !string.IsNullOrEmpty(x?.Email));
            IObservable<bool> isPresenceAllowChat = this.WhenAnyValue(x => x.ChatSessionFieldViewModel.EntityStatus.PresenceStateProxy.ChatState)
                .WhereNotNull()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Select(chatPresence => chatPresence != OneHubChatState.Offline);
            IObservable<bool> hasMessageToSend = this.WhenAnyValue(x => x.MessageToSend, message => !string.IsNullOrEmpty(message));
            IObservable<bool> isAllowedSendFiles = this.WhenAnyValue(x => x.IsInstantMessagingSendFileGranted);
            IObservable<bool> hasLoadedMessages = this.WhenAnyValue(x => x.HasLoadedMessages);

            // Observable.Return gives a constant: calling is enabled only in peer sessions and is
            // never re-evaluated.
            CommandPlaceCall = ReactiveCommand.CreateFromTask(PlaceCallAsync, Observable.Return(_isPeerChatSession));
            CommandSendEmail = ReactiveCommand.Create(SendEmail, canSendEmail);
            CommandHideChatSession = ReactiveCommand.Create(HideChatSession, Observable.Return(_isPeerChatSession));
            // Presence and permission feed the two-argument IsSendAttachmentAllowed, which also
            // requires a peer session. Example: a peer session with the peer in any state other
            // than Offline and the permission granted gives true, while a multi-user session gives
            // false whatever the other inputs.
            CommandOpenSendAttachmentsDialog = ReactiveCommand.Create(OpenSendAttachmentsDialog, isPresenceAllowChat.CombineLatest(isAllowedSendFiles, IsSendAttachmentAllowed));
            // Only the permission gates this command, so the handler re-checks presence and peer
            // session itself.
            CommandOpenClipboardSendFilePreview = ReactiveCommand.Create<object>(OpenSendFilePreviewDialogFromClipboard, isAllowedSendFiles);
            CommandSendMessage = ReactiveCommand.CreateFromTask(ExecuteSendMessageAsync, hasMessageToSend);
            // The bool result of each load is fed back into HasLoadedMessages by
            // isHistoryLoadedSubscribe.
            CommandLoadChatMessages = ReactiveCommand.CreateFromTask<bool>(LoadChatMessagesAsync, hasLoadedMessages);
            CommandUpdateSeenMessages = ReactiveCommand.Create(() =>
            {
                // Marks every message seen and clears this peer's chat notifications, the same
                // steps taken after a successful send.
                chatSessionFieldViewModel.ChatSession.SetAllMessagesSeen();
                _notificationService.ClearChatNotifications(chatSessionFieldViewModel.PeerJabberId);
            });

            IDisposable openSendAttachmentDialogSendAttachmentsSubscribe = CommandOpenSendAttachmentsDialog
                .Where(filePath => !string.IsNullOrEmpty(filePath))
                .Subscribe(OpenSendFilePreviewDialog);
            IDisposable isHistoryLoadedSubscribe = CommandLoadChatMessages.Subscribe(x => HasLoadedMessages = x);

            _cleanUp = Disposable.Create(() =>
            {
                permissionChangedSubscribe.Dispose();
                openSendAttachmentDialogSendAttachmentsSubscribe.Dispose();
                isHistoryLoadedSubscribe.Dispose();
            });
        }

        private async Task PlaceCallAsync()
        {
            // Records a metric before dialling the entity's primary phone number, with an empty
            // second argument.
            SolvaRia.Utils.Utils.Tracking.TrackMetrics("PlaceCall", "Chat");
            await _phoneService.PlaceCallWithPhoneAsync(ChatSessionFieldViewModel.EntityStatus.PrimaryPhoneNumber, string.Empty, PhoneNumberSource.ChatContent);
        }

        private void SendEmail()
        {
            ProcessUtils.OpenEmail(ChatSessionFieldViewModel.EntityStatus.Email, string.Empty, string.Empty);
        }

        private void HideChatSession()
        {
            ChatSessionFieldViewModel.ChatSession.HideChatSession();
        }

        private string OpenSendAttachmentsDialog()
        {
            // The dialog starts at the MyComputer special folder, and its returned path is what
            // the command emits to the subscription above.
            return _dialogService.GetFilePathDialog(Environment.GetFolderPath(Environment.SpecialFolder.MyComputer));
        }

        private void OpenSendFilePreviewDialogFromClipboard(object copiedObject)
        {
            // Needed because the command itself is gated only by the permission.
            if (!IsSendAttachmentAllowed())
            {
                return;
            }

            string filePath;
            // A copied image is first written to a PNG file. A string is taken as a file path. Any
            // other object gives null and stops here.
            if (copiedObject is BitmapSource copiedImage)
            {
                filePath = SaveCopiedImage(copiedImage);
            }
            else
            {
                filePath = copiedObject as string;
            }

            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            OpenSendFilePreviewDialog(filePath);
        }

        private bool IsSendAttachmentAllowed()
        {
            // Missing entity status or presence proxy means no attachment can be sent.
            OneHubPresenceStateProxy presenceStateProxy = ChatSessionFieldViewModel.EntityStatus?.PresenceStateProxy;
            if (presenceStateProxy == null)
            {
                return false;
            }

            bool isPeerLoggedOn = presenceStateProxy.ChatState != OneHubChatState.Offline;
            // Queries the service directly instead of reading IsInstantMessagingSendFileGranted.
            bool isOwnUserAllowedSendFiles = HasInstantMessagingSendFilePermission();

            return IsSendAttachmentAllowed(isPeerLoggedOn, isOwnUserAllowedSendFiles);
        }

        private bool IsSendAttachmentAllowed(bool isPeerLoggedOn, bool isOwnUserAllowedSendFiles)
        {
            return _isPeerChatSession && isPeerLoggedOn && isOwnUserAllowedSendFiles;
        }

        private string SaveCopiedImage(BitmapSource copiedImage)
        {
            // The file name comes from a base64-encoded GUID, so repeated pastes get separate
            // files.
            string fileName = "Image_" + CommonUtils.GetBase64EncodedGuid() + ".png";
            // An empty SentFilesFolder setting falls back to the system temp directory.
            var directoryPath = string.IsNullOrEmpty(SettingsManager.Settings.SentFilesFolder) ? Path.GetTempPath() : SettingsManager.Settings.SentFilesFolder;
            string filePath = Path.Combine(directoryPath, fileName);

            // A failure to create the folder or to write the image returns null, which the
            // clipboard handler treats as nothing to send.
            if (!CommonUtils.TryCreateDirectoryIfNotExists(directoryPath))
            {
                return null;
            }

            if (!CommonUtils.TryCreateFileFromImage(filePath, copiedImage))
            {
                return null;
            }

            return filePath;
        }

        private void OpenSendFilePreviewDialog(string filePath)
        {
            // The file is sent only when the dialog result equals true; any other result does
            // nothing.
            _dialogService.ShowDialog(new ChatSendFilePreviewViewModel(filePath), nameof(ChatSendFilePreviewViewModel), (dialogResult) =>
            {
                if (dialogResult == true)
                {
                    ChatSessionFieldViewModel?.SendFile(filePath);
                }
            }, isCentered: true);
        }

        private async Task ExecuteSendMessageAsync()
        {
            bool isMessageSendSucceed = await SendChatMessageAsync(ChatSessionFieldViewModel.ChatSession, MessageToSend);
            // On failure the typed text stays in the box so it can be sent again.
            if (!isMessageSendSucceed)
            {
                return;
            }

            MessageToSend = string.Empty;
        }

        private async Task<bool> SendChatMessageAsync(BaseChatSession chatSession, string messageText)
        {
            // A null session sends nothing and reports failure.
            if (chatSession == null)
            {
                return false;
            }

            ErrorCode errorCode = await chatSession.SendChatMessageAsync(messageText);
            // Only ErrorCode.NoError counts as sent; then messages are marked seen and the peer's
            // notifications are cleared.
            bool isSentSucceed = errorCode == ErrorCode.NoError;
            if (isSentSucceed)
            {
                chatSession.SetAllMessagesSeen();
                _notificationService.ClearChatNotifications(chatSession.PeerJabberId);
            }

            return isSentSucceed;
        }

        private async Task<bool> LoadChatMessagesAsync()
        {
            // Requests up to 10 more history messages; the returned bool becomes
            // HasLoadedMessages.
            return await ChatSessionFieldViewModel.ChatSession.LoadMoreMessagesFromHistoryAsync(10);
        }

        private bool HasInstantMessagingSendFilePermission()
        {
            // Uses the same permission name as the PermissionChanged filter in the constructor,
            // and the two must match.
            return _oneHubMeService.IsPermissionGranted("instant_messaging_send_file");
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Subscriptions on the commands are ended before the commands themselves are
                    // disposed.
                    _cleanUp?.Dispose();

                    CommandPlaceCall?.Dispose();
                    CommandSendEmail?.Dispose();
                    CommandHideChatSession?.Dispose();
                    CommandOpenSendAttachmentsDialog?.Dispose();
                    CommandOpenClipboardSendFilePreview?.Dispose();
                    CommandSendMessage?.Dispose();
                    CommandLoadChatMessages?.Dispose();
                    CommandUpdateSeenMessages?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
