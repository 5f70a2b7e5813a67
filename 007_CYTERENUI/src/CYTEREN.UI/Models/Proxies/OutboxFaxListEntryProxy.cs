/*
 * Presents a QueuedFax from the outgoing queue as a fax list entry. It reuses the base proxy's
 * shape through the protected constructor and overrides every member that would read a
 * UciFaxListEntry. StateChanged updates UciFaxState and the Info text. RetryCountChanged updates
 * RetryCount, IsFailed and LastChange. All of these raise PropertyChanged, and Dispose ends both
 * subscriptions.
 */
using System;
using System.Reactive.Disposables;
using CYTEREN.Domain.Models.Various;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Utils;

namespace CYTEREN.UI.Models.Proxies
{
    public class OutboxFaxListEntryProxy : FaxListEntryProxy
    {
        private readonly IDisposable _cleanUp;
        private readonly QueuedFax _queuedFax;
        private string _info;
        private int _retryCount;
        private bool _isRetrying;
        private UciFaxState _uciFaxState;
        private DateTime _lastChange;

        public override string Info
        {
            get => _info;

            protected set
                => SetAndRaise(ref _info, value);
        }

        public override string FaxFilePath
        {
            get => _queuedFax.FilePath;

            // Writes are discarded; the path always comes from the queued fax.
            set { }
        }

        public override int RetryCount
        {
            get => _retryCount;

            protected set
            {
                // LastChange is stamped and raised first, so by the time RetryCount's change is
                // reported both already hold their new values.
                LastChange = DateTime.Now;
                SetAndRaise(ref _retryCount, value);
            }
        }

        public override bool IsFailed
        {
            // True once the queued fax has been retried at least once: RetryCount 1 makes it true
            // and 0 makes it false.
            get => _isRetrying;

            protected set => SetAndRaise(ref _isRetrying, value);
        }

        public override UciFaxState UciFaxState
        {
            get => _uciFaxState;

            protected set => SetAndRaise(ref _uciFaxState, value);
        }
        
        public override DateTime LastChange
        {
            get => _lastChange;
            
            protected set => SetAndRaise(ref _lastChange, value);
        }

        public override string Id => _queuedFax.Id;

        public override string JabberId => string.Empty;

        public override string Name => _queuedFax.FilePath;

        public override string PhoneNumber => _queuedFax.FaxNumber;

        /// <summary>
        /// Only the getter is overridden, so reading always gives Outbox, whatever is assigned
        /// through the base setter.
        /// </summary>
        public override UciFaxFolder UciFaxFolder => UciFaxFolder.Outbox;

        public override DateTime Timestamp => _queuedFax.Timestamp;

        public override DateTime StartTime => _queuedFax.Timestamp;

        public override bool IsIncomingFax => false;

        public override bool IsGroupFax => false;

        public OutboxFaxListEntryProxy(QueuedFax queuedFax)
        {
            _queuedFax = queuedFax;

            // Starts at construction time; after that it moves only when RetryCount is set.
            _lastChange = DateTime.Now;

            IDisposable stateRefresher = queuedFax.StateChanged.Subscribe(_ =>
            {
                UciFaxState = queuedFax.UciFaxState;
                // The text comes from FaxQueueUtils for the current state and retry count, and it
                // is refreshed only on state changes, not on retries alone.
                Info = FaxQueueUtils.GetQueuedFaxStateInfo(queuedFax.UciFaxState, queuedFax.RetryCount);
            });

            IDisposable retryCountRefresher =  queuedFax.RetryCountChanged.Subscribe(_ =>
            {
                RetryCount = queuedFax.RetryCount;
                IsFailed = queuedFax.RetryCount > 0;
            });

            _cleanUp = Disposable.Create(() =>
            {
                retryCountRefresher.Dispose();
                stateRefresher.Dispose();
            });
        }

        public override void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
