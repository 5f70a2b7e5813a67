/*
 * Shows one chat file transfer in the UI. It copies the transfer's progress into Progress and lets
 * the user accept or reject an incoming file through two commands, which pass the session and
 * transfer details to the chat service. Progress and status changes are moved onto the given
 * scheduler, or the main-thread scheduler, before they reach bound state. Dispose ends the
 * progress subscription and disposes both commands.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.UI.Models;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Controls
{
    public class ChatFileTransferViewModel : DisposableReactiveObject
    {
        private readonly IChatService _chatService;
        private bool _disposed;

        private readonly IDisposable _progressSubscribe;
        
        private readonly Peer2PeerChatSession _chatSession;
        private readonly FileTransferDetails _fileTransferDetails;
        
        [ObservableAsProperty]
        public double Progress { get; }
        
        [ObservableAsProperty]
        public bool CanInteract { get; }
        
        /// <summary>
        /// Returns the full local path of the file, not only the file name.
        /// </summary>
        public string FileName => _fileTransferDetails.LocalFileFullPath;
        
        public ReactiveCommand<Unit, Unit> CommandReceiveFile { get; }
        public ReactiveCommand<Unit, Unit> CommandRejectFile { get; }
        
        public ChatFileTransferViewModel(Peer2PeerChatSession chatSession,
            FileTransferDetails fileTransferDetails, IChatService? chatService = null, IScheduler? scheduler = null)
        {
            _chatSession = chatSession;
            _fileTransferDetails = fileTransferDetails;
            // An injected service takes priority, so tests can supply their own; otherwise the
            // service is resolved from the Splat locator.
            _chatService = chatService ?? Splat.Locator.Current.GetService<IChatService>();

            // The subscription is kept so Dispose can end it. ObserveOn delivers progress updates
            // on the UI scheduler, because bindings read Progress.
            _progressSubscribe = fileTransferDetails.HasProgressChanged
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.Progress);
            
            // Both commands can run only while the status is anything other than Transfering, and
            // never for outgoing transfers, because the sender cannot accept or reject their own
            // file.
            var canInteract = fileTransferDetails.HasStatusChanged
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Select(status => status != FileTransferStatus.Transfering &&
                                  !_fileTransferDetails.Outgoing);
            
            CommandReceiveFile = ReactiveCommand.Create(ReceiveFile, canInteract);
            CommandRejectFile = ReactiveCommand.Create(RejectFile, canInteract);
        }
        
        private void ReceiveFile()
        {
            _chatService.ReceiveFile(_chatSession, _fileTransferDetails);
        }
        
        private void RejectFile()
        {
            _chatService.RejectFile(_chatSession, _fileTransferDetails);
        }
        
        /// <summary>
        /// The _disposed flag makes repeated calls release resources only once. The base Dispose
        /// still runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                if (disposing)
                {
                    _progressSubscribe?.Dispose();
                    CommandReceiveFile?.Dispose();
                    CommandRejectFile?.Dispose();
                }

                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
