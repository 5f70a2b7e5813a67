/*
 * Wraps a queued fax for display, mirroring its state, info text, retry count and a derived failed
 * flag as change-notifying properties. The constructor sets these from the fax, and then two
 * subscriptions keep them in step. State changes refresh the state and the info text, while retry
 * count changes refresh the count and the failed flag. Dispose ends both subscriptions.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Utils;

namespace CYTEREN.UI.Models.Proxies
{
    public class QueuedFaxProxy : AbstractNotifyPropertyChanged
    {
        private readonly IDisposable _cleanUp;
        private readonly QueuedFax _queuedFax;
        private string _info;
        private int _retryCount;
        private bool _isRetrying;
        private OneHubOutgoingFaxState _outgoingFaxState;
        private DateTime _lastChange;

        public string Info
        {
            get => _info;
            private set => SetAndRaise(ref _info, value);
        }

        public int RetryCount
        {
            get => _retryCount;
            // Every assignment stamps LastChange with the current time, even when the count itself
            // does not change.
            protected set
            {
                LastChange = DateTime.Now;
                SetAndRaise(ref _retryCount, value);
            }
        }

        public bool IsFailed
        {
            get => _isRetrying;
            protected set => SetAndRaise(ref _isRetrying, value);
        }

        public OneHubOutgoingFaxState OutgoingFaxState
        {
            get => _outgoingFaxState;
            private set => SetAndRaise(ref _outgoingFaxState, value);
        }

        public DateTime LastChange
        {
            get => _lastChange;
            protected set => SetAndRaise(ref _lastChange, value);
        }

        public string Id => _queuedFax.Id;

        public string FilePath => _queuedFax.FilePath;

        public string FaxNumber => _queuedFax.FaxNumber;

        public DateTime Timestamp => _queuedFax.Timestamp;

        public QueuedFaxProxy(QueuedFax queuedFax)
        {
            _queuedFax = queuedFax;

            // A missing file changes the wrapped fax's own state to FileNotFound, so the state
            // read just below reflects it.
            if (!File.Exists(_queuedFax.FilePath))
            {
                _queuedFax.OutgoingFaxState = OneHubOutgoingFaxState.FileNotFound;
            }

            _lastChange = DateTime.Now;
            OutgoingFaxState = queuedFax.OutgoingFaxState;
            Info = queuedFax.OutgoingFaxState.GetQueuedFaxStateInfo(queuedFax.RetryCount);
            RetryCount = queuedFax.RetryCount;
            // For example, a retry count of 2 marks the fax as failed whatever its state. With 0
            // retries, the fax counts as failed only when its file is missing.
            IsFailed = queuedFax.RetryCount > 0 || OutgoingFaxState == OneHubOutgoingFaxState.FileNotFound;

            var stateRefresher = queuedFax.StateChanged.Subscribe(_ =>
            {
                OutgoingFaxState = queuedFax.OutgoingFaxState;
                Info = queuedFax.OutgoingFaxState.GetQueuedFaxStateInfo(queuedFax.RetryCount);
            });

            var retryCountRefresher = queuedFax.RetryCountChanged.Subscribe(_ =>
            {
                RetryCount = queuedFax.RetryCount;
                // This uses the proxy's OutgoingFaxState, which only the state subscription
                // updates. Info is not recomputed here, so it still reflects the retry count seen
                // at the last state change.
                IsFailed = queuedFax.RetryCount > 0 || OutgoingFaxState == OneHubOutgoingFaxState.FileNotFound;
            });

            _cleanUp = Disposable.Create(() =>
            {
                retryCountRefresher.Dispose();
                stateRefresher.Dispose();
            });
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
