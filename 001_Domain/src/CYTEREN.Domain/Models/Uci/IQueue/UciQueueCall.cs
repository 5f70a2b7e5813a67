/*
 * Wraps a UCI queue call. Its identity fields (call id, queue account, caller name and number,
 * incoming time) are fixed once at construction. Update refreshes only the state, connected time
 * and associated agent account ids, and each goes through a setter that emits on its own replaying
 * stream only when the value differs. The constructor ends by calling Update, so the first values
 * are compared against the defaults and usually emit right away.
 */
using de.cyteren.integration.uci.java.v30.types;
using CYTEREN.Domain.Utils;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Models.Uci.IQueue
{
    /// <summary>
    /// Wrapper for uci queue call. Extends the UCI queue call type with additional properties.
    /// </summary>
    public class UciQueueCall
    {
        /// <summary>
        /// Every subject keeps only the latest value, which a new subscriber receives at once.
        /// </summary>
        private readonly ISubject<UciQueueCallState> _uciQueueCallStateChanged =
            new ReplaySubject<UciQueueCallState>(1);
        private readonly ISubject<DateTime> _connectedTimeChanged =
            new ReplaySubject<DateTime>(1);
        private readonly ISubject<List<int>> _associatedQueueAgentAccountIdsChanged =
            new ReplaySubject<List<int>>(1);

        /// <summary>
        /// Is emitted if <see cref="UciQueueCallState"/> changed.
        /// </summary>
        public IObservable<UciQueueCallState> UciQueueCallStateChanged
        {
            get => _uciQueueCallStateChanged.AsObservable();
        }

        /// <summary>
        /// Is emitted if <see cref="ConnectedTime"/> changed.
        /// </summary>
        public IObservable<DateTime> ConnectedTimeChanged
        {
            get => _connectedTimeChanged.AsObservable();
        }

        /// <summary>
        /// Is emitted if when <see cref="AssociatedQueueAgentAccountIds"/> changed.
        /// </summary>
        public IObservable<List<int>> AssociatedQueueAgentAccountIdsChanged
        {
            get => _associatedQueueAgentAccountIdsChanged.AsObservable();
        }

        public string CallId { get; set; }

        public int QueueAccountId { get; set; }

        public string Name { get; set; }

        public string Number { get; set; }

        public DateTime IncomingTime { get; set; }

        public DateTime ConnectedTime { get; set; }

        public UciQueueCallState UciQueueCallState { get; set; }

        public List<int> AssociatedQueueAgentAccountIds { get; set; }

        internal UciQueueCall(de.cyteren.integration.uci.java.v30.types.UciQueueCall uciQueueCall)
        {
            CallId = uciQueueCall.getCallId();
            // intValue() unwraps the boxed UCI value into a plain int.
            QueueAccountId = uciQueueCall.getQueueAccountId().intValue();
            Name = uciQueueCall.getCallerName();
            Number = uciQueueCall.getCallerNumber();
            IncomingTime = uciQueueCall.getIncommingTime().ConvertUciTimestampWithAdjustment();

            // At this point ConnectedTime holds DateTime.MinValue and
            // AssociatedQueueAgentAccountIds is null. Any converted time other than MinValue and
            // any non-null list therefore emit during construction.
            Update(uciQueueCall);
        }

        internal void Update(de.cyteren.integration.uci.java.v30.types.UciQueueCall uciQueueCall)
        {
            // The three setters run in this order. A subscriber to the state stream, triggered
            // synchronously, still sees the previous ConnectedTime and agent list.
            SetState(uciQueueCall.getState().ConvertQueueCallState());
            SetConnectedTime(uciQueueCall.getConnectedTime().ConvertUciTimestampWithAdjustment());
            SetAssociatedQueueAgentAccountIds(uciQueueCall.getAgents().ConvertToIntList());
        }

        private void SetState(UciQueueCallState uciQueueCallState)
        {
            if (uciQueueCallState == UciQueueCallState)
            {
                return;
            }

            UciQueueCallState = uciQueueCallState;
            _uciQueueCallStateChanged.OnNext(uciQueueCallState);
        }

        private void SetConnectedTime(DateTime connectedTime)
        {
            if (connectedTime == ConnectedTime)
            {
                return;
            }

            ConnectedTime = connectedTime;
            _connectedTimeChanged.OnNext(connectedTime);
        }

        private void SetAssociatedQueueAgentAccountIds(List<int> associatedQueueAgentAccountIds)
        {
            // List equality here compares references, not contents. Each call with a different
            // list instance emits, even if it holds the same ids, while passing the same instance
            // again does not.
            if (associatedQueueAgentAccountIds == AssociatedQueueAgentAccountIds)
            {
                return;
            }

            AssociatedQueueAgentAccountIds = associatedQueueAgentAccountIds;
            _associatedQueueAgentAccountIdsChanged.OnNext(associatedQueueAgentAccountIds);
        }
    }
}
