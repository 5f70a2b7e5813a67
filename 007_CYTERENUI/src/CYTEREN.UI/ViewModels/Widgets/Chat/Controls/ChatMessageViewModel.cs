/*
 * Wraps one domain chat message for display, copying its sender name, text, timestamp and
 * direction, and classifies the text once at construction as plain text, a file link or an image
 * link. That classification decides whether the action command hands the text to ProcessUtils, and
 * it fills the file name and image Uri the view shows. Dispose releases both commands once.
 */
using ReactiveUI;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Chat;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using System;
using System.IO;
using System.Reactive;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Controls
{
    public class ChatMessageViewModel : DisposableReactiveObject
    {
        private bool _disposed;

        public string Name { get; }
        public string MessageText { get; }
        public DateTime Timestamp { get; }
        public bool Outbound { get; }
        public ChatMessageTextType ChatMessageTextType { get; private set; }
        public string FileName { get; private set; }
        public Uri ImageUri { get; private set; }
        public ReactiveCommand<Unit, Unit> CommandExecuteChatMessageAction { get; }
        public ReactiveCommand<Unit, Unit> CommandOpenFileLocation { get; }

        public ChatMessageViewModel(ChatMessage chatMessage)
        {
            Name = chatMessage.DisplayName;
            MessageText = chatMessage.MessageText;
            Timestamp = chatMessage.Timestamp;
            Outbound = chatMessage.Outbound;

            SetChatMessageType(chatMessage.MessageText);

            CommandExecuteChatMessageAction = ReactiveCommand.Create(ExecuteChatMessageAction);
            CommandOpenFileLocation = ReactiveCommand.Create(OpenFileLocation);
        }

        private void SetChatMessageType(string text)
        {
            if (!text.StartsWith("file:///"))
            {
                ChatMessageTextType = ChatMessageTextType.Default;
                return;
            }

            FileName = Path.GetFileName(text);
            if (!text.IsImageFilename())
            {
                ChatMessageTextType = ChatMessageTextType.File;
                return;
            }

            ChatMessageTextType = ChatMessageTextType.Image;
            ImageUri = CommonUtils.CreateUri(text);
        }

        /// <summary>
        /// Plain text messages do nothing; file and image messages pass the whole message text, the
        /// file URI, to TryOpenProcess.
        /// </summary>
        private void ExecuteChatMessageAction()
        {
            if (ChatMessageTextType == ChatMessageTextType.Default)
            {
                return;
            }

            ProcessUtils.TryOpenProcess(MessageText);
        }

        private void OpenFileLocation()
        {
            // The folder is derived from the full message text, not from FileName.
            ProcessUtils.OpenExplorer(CommonUtils.GetFolderPathFromUri(MessageText));
        }

        /// <summary>
        /// The _disposed flag lets the commands be disposed at most once across repeated calls,
        /// while base.Dispose still runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    CommandExecuteChatMessageAction?.Dispose();
                    CommandOpenFileLocation?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
