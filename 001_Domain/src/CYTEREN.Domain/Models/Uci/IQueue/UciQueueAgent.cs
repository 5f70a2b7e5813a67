using de.cyteren.integration.uci.java.v30.types;
using CYTEREN.Domain.Utils;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Models.Uci.IQueue
{
    /// <summary>
    /// Wrapper for uci queue agent. 
    /// Extends the UCI queue item type with <see cref="UciQueueCall"/>
    /// </summary>
    public class UciQueueAgent
    {
        private readonly ISubject<UciQueueCall> _uciQueueCallChanged =
            new ReplaySubject<UciQueueCall>(1);

        /// <summary>
        /// Is emitted if <see cref="UciQueueCall"/> changed.
        /// </summary>
        public IObservable<UciQueueCall> UciQueueCallChanged
        {
            get => _uciQueueCallChanged.AsObservable();
        }

        public UciQueueAgentState UciQueueAgentState { get; set; }

        public UciQueueCall UciQueueCall { get; set; }

        public int AccountId
        {
            // AccountId and Name read through UciQueueAgentState, so both throw if it is null.
            get => UciQueueAgentState.AccountId;
        }

        public string Name
        {
            get => UciQueueAgentState.Name;
        }

        internal UciQueueAgent(UciQueueAgentState uciQueueAgentState, UciQueueCall uciQueueCall)
        {
            UciQueueAgentState = uciQueueAgentState;
            // Assigned directly, so UciQueueCallChanged stays empty until UpdateCall sets a
            // different call.
            UciQueueCall = uciQueueCall;
        }

        internal void UpdateState(QueueAgentState queueAgentState)
        {
            // Agent state changes are published by UciQueueAgentState's own observables, not by
            // this class.
            UciQueueAgentState.Update(queueAgentState);
        }

        /// <summary>
        /// Update with given queue call. If call is initiated from UCI server, only <see cref="UciQueueAgentState"/>
        /// is available but not the <see cref="UciQueueCall"/>. The call can then be set by this function.
        /// </summary>
        internal void UpdateCall(UciQueueCall uciQueueCall)
        {
            // This is a reference comparison. A new instance with identical data still emits, and
            // passing null after a call emits null.
            if (uciQueueCall == UciQueueCall)
            {
                return;
            }

            UciQueueCall = uciQueueCall;
            _uciQueueCallChanged.OnNext(uciQueueCall);
        }
    }
}
