/*
 * Holds a queue's live counters and publishes each one on its own replaying stream. One
 * constructor takes a UCI QueueStatistics, copies its fixed Id and AccountId, and then runs
 * Update. The other stores only an account id and leaves every counter and Id at 0 without
 * emitting. Update pushes the six counters through setters that assign and emit only when the new
 * value differs from the stored one.
 */
using de.cyteren.integration.uci.java.v30.types;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Models.Uci.IQueue
{
    /// <summary>
    /// Wrapper for uci queue statitics. Extends the UCI queue statistic type with <see cref="Observable"/>s.
    /// </summary>
    public class UciQueueStatistics
    {
        /// <summary>
        /// Each subject buffers one value, so a late subscriber receives the most recent change. If
        /// a counter has never changed from its initial 0, there is nothing to replay, and the
        /// property itself must be read.
        /// </summary>
        private readonly ISubject<int> _callersInQueueChanged =
            new ReplaySubject<int>(1);
        private readonly ISubject<int> _freeAgentsChanged =
            new ReplaySubject<int>(1);
        private readonly ISubject<int> _missedCallsChanged =
            new ReplaySubject<int>(1);
        private readonly ISubject<int> _unansweredCallsChanged =
            new ReplaySubject<int>(1);
        private readonly ISubject<int> _averageWaitingTimeChanged =
            new ReplaySubject<int>(1);
        private readonly ISubject<int> _totalCallsChanged =
            new ReplaySubject<int>(1);

        /// <summary>
        /// Is emitted if <see cref="CallersInQueue"/> changed.
        /// </summary>
        public IObservable<int> CallersInQueueChanged
        {
            get => _callersInQueueChanged.AsObservable();
        }

        /// <summary>
        /// Is emitted if <see cref="FreeAgents"/> changed.
        /// </summary>
        public IObservable<int> FreeAgentsChanged
        {
            get => _freeAgentsChanged.AsObservable();
        }

        /// <summary>
        /// Is emitted if <see cref="MissedCalls"/> changed.
        /// </summary>
        public IObservable<int> MissedCallsChanged
        {
            get => _missedCallsChanged.AsObservable();
        }

        /// <summary>
        /// Is emitted if <see cref="UnansweredCalls"/> changed.
        /// </summary>
        public IObservable<int> UnansweredCallsChanged
        {
            get => _unansweredCallsChanged.AsObservable();
        }

        /// <summary>
        /// Is emitted if <see cref="AverageWaitingTime"/> changed.
        /// </summary>
        public IObservable<int> AverageWaitingTimeChanged
        {
            get => _averageWaitingTimeChanged.AsObservable();
        }

        /// <summary>
        /// Is emitted if <see cref="TotalCalls"/> changed.
        /// </summary>
        public IObservable<int> TotalCallsChanged
        {
            get => _totalCallsChanged.AsObservable();
        }

        public int Id { get; set; }

        public int AccountId { get; set; }

        public int FreeAgents { get; set; }

        public int MissedCalls { get; set; }

        public int TotalCalls { get; set; }

        public int UnansweredCalls { get; set; }

        public int AverageWaitingTime { get; set; }

        public int CallersInQueue { get; set; }

        /// <summary>
        /// Id and AccountId are set only here and in the account-only constructor. Update never
        /// touches them.
        /// </summary>
        internal UciQueueStatistics(QueueStatistics queueStatistics)
        {
            Id = queueStatistics.getId();
            AccountId = queueStatistics.getAccountId();

            // Counters start at 0 before this call. For example, data with FreeAgents 3 and
            // MissedCalls 0 emits 3 on FreeAgentsChanged but nothing on MissedCallsChanged.
            Update(queueStatistics);
        }

        /// <summary>
        /// Builds an empty statistics object for an account before any server data exists. A later
        /// Update fills the counters, and from that point it behaves like the other constructor,
        /// although Id stays 0.
        /// </summary>
        internal UciQueueStatistics(int accountId)
        {
            AccountId = accountId;
        }

        /// <summary>
        /// The setters run in a fixed order, and each emission is delivered synchronously. While
        /// FreeAgentsChanged is being handled, the later counters, such as CallersInQueue, still
        /// hold their previous values.
        /// </summary>
        internal void Update(QueueStatistics queueStatistics)
        {
            SetFreeAgents(queueStatistics.getFreeAgents());
            SetMissedCalls(queueStatistics.getMissedCalls());
            SetTotalCalls(queueStatistics.getTotalCalls());
            SetUnansweredCalls(queueStatistics.getUnansweredCalls());
            SetAverageWaitingTime(queueStatistics.getAverageWaitingTime());
            SetCallersInQueue(queueStatistics.getCallersInQueue());
        }

        private void SetFreeAgents(int freeAgents)
        {
            // Equal values return early, so repeated statistics with no change produce no
            // notifications.
            if (freeAgents == FreeAgents)
            {
                return;
            }

            FreeAgents = freeAgents;
            _freeAgentsChanged.OnNext(freeAgents);
        }

        private void SetMissedCalls(int missedCalls)
        {
            if (missedCalls == MissedCalls)
            {
                return;
            }

            MissedCalls = missedCalls;
            _missedCallsChanged.OnNext(missedCalls);
        }

        private void SetTotalCalls(int totalCalls)
        {
            if (totalCalls == TotalCalls)
            {
                return;
            }

            TotalCalls = totalCalls;
            _totalCallsChanged.OnNext(totalCalls);
        }

        private void SetUnansweredCalls(int unansweredCalls)
        {
            if (unansweredCalls == UnansweredCalls)
            {
                return;
            }

            UnansweredCalls = unansweredCalls;
            _unansweredCallsChanged.OnNext(unansweredCalls);
        }

        private void SetAverageWaitingTime(int averageWaitingTime)
        {
            if (averageWaitingTime == AverageWaitingTime)
            {
                return;
            }

            AverageWaitingTime = averageWaitingTime;
            _averageWaitingTimeChanged.OnNext(averageWaitingTime);
        }

        private void SetCallersInQueue(int callersInQueue)
        {
            // CallersInQueue is updated last, so its observers see all other counters already
            // refreshed from the same data.
            if (callersInQueue == CallersInQueue)
            {
                return;
            }

            CallersInQueue = callersInQueue;
            _callersInQueueChanged.OnNext(callersInQueue);
        }


    }
}
