/*
 * Extends the inherited user state with queue data: the agent's name, queue account id and queue
 * login flag. Each of these is published through its own replaying stream. The constructor copies
 * the three values directly, so no stream emits for the initial state. Update first refreshes the
 * base state, then runs each value through a setter that traces and emits only when the value
 * differs.
 */
using de.cyteren.integration.uci.java.v30.types;
using CYTEREN.Domain.Models.Uci.UserState;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Models.Uci.IQueue
{
    /// <summary>
    /// Wrapper for uci queue agent state. Extends QueueAgentState with <see cref="UciQueueCall"/>.
    /// QueueAgentState gives information about whether the agents is logged in into the queue or not.
    /// </summary>
    public class UciQueueAgentState : UciUserState
    {
        private readonly ISubject<string> _nameChanged =
            new ReplaySubject<string>(1);
        /// <summary>
        /// Each subject replays only its last value. Because construction does not emit, a
        /// subscriber sees nothing until an Update actually changes that value.
        /// </summary>
        private readonly ISubject<int> _queueAccountIdChanged =
            new ReplaySubject<int>(1);
        private readonly ISubject<bool> _isLoggedInChanged =
            new ReplaySubject<bool>(1);

        public string Name { get; set; }

        public int QueueAccountId { get; set; }

        public bool IsLoggedIn { get; set; }

        /// <summary>
        /// Is emitted if <see cref="Name"/> changed.
        /// </summary>
        public IObservable<string> NameChanged
        {
            get => _nameChanged.AsObservable();
        }

        /// <summary>
        /// Is emitted if <see cref="QueueAccountId"/> changed.
        /// </summary>
        public IObservable<int> QueueAccountIdChanged
        {
            get => _queueAccountIdChanged.AsObservable();
        }

        /// <summary>
        /// Is emitted if <see cref="IsLoggedIn"/> changed.
        /// </summary>
        public IObservable<bool> IsLoggedInChanged
        {
            get => _isLoggedInChanged.AsObservable();
        }

        internal UciQueueAgentState(QueueAgentState queueAgentState) : base(queueAgentState)
        {
            Name = queueAgentState.getName();
            QueueAccountId = queueAgentState.getQueueAccountId();
            IsLoggedIn = queueAgentState.isLoggedIn();
        }

        internal void Update(QueueAgentState queueAgentState)
        {
            // The base state is refreshed before the queue fields, so observers reacting to these
            // changes already see the updated base values, including AccountId used in the trace
            // text.
            base.Update(queueAgentState);

            SetName(queueAgentState.getName());
            SetQueueAccountId(queueAgentState.getQueueAccountId());
            SetIsLoggedIn(queueAgentState.isLoggedIn());
        }

        private void SetName(string name)
        {
            if (name == Name)
            {
                return;
            }

            // The log line is written before the assignment, so it can show the old and new
            // values, for example "Name changed Alice -> Bob".
            Logger.Trace($"QueueAgentState for account {AccountId}: Name changed {Name} -> {name}");
            Name = name;
            _nameChanged.OnNext(name);
        }

        private void SetQueueAccountId(int queueAccountId)
        {
            if (queueAccountId == QueueAccountId)
            {
                return;
            }

            Logger.Trace($"QueueAgentState for account {AccountId}: Queue Account ID changed {QueueAccountId} -> {queueAccountId}");
            QueueAccountId = queueAccountId;
            _queueAccountIdChanged.OnNext(queueAccountId);
        }

        private void SetIsLoggedIn(bool isLoggedIn)
        {
            // Both values are bools, so only a real flip, for example false to true, reaches the
            // trace and the stream.
            if (isLoggedIn == IsLoggedIn)
            {
                return;
            }

            Logger.Trace($"QueueAgentState for account {AccountId}: IsLoggedIn changed {IsLoggedIn} -> {isLoggedIn}");
            IsLoggedIn = isLoggedIn;
            _isLoggedInChanged.OnNext(isLoggedIn);
        }
    }
}
