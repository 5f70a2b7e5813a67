/*
 * Mirrors a queue statistics model as bindable properties. The constructor copies the model's six
 * current counts, then subscribes to each change stream and writes every new value into the
 * matching property, which raises PropertyChanged. Dispose ends all six subscriptions, after which
 * the proxy keeps its last values. Writes to the proxy's setters change only the proxy, never the
 * model.
 */
using DynamicData.Binding;
using CYTEREN.Domain.Models.Uci.IQueue;
using System;
using System.Reactive;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Models.Proxies
{
    public class UciQueueStatisticsProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// One handle that ends all six subscriptions together.
        /// </summary>
        private readonly IDisposable _cleanUp;
        private int _callersInQueue;
        private int _freeAgents;
        private int _missedCalls;
        private int _unansweredCalls;
        private int _averageWaitingTime;
        private int _totalCalls;


        /// <summary>
        /// DynamicData's SetAndRaise raises PropertyChanged only when the new value differs from
        /// the stored one, so a repeated count of 3 produces no notification.
        /// </summary>
        public int CallersInQueue
        {
            get => _callersInQueue;
            set => SetAndRaise(ref _callersInQueue, value);
        }

        public int FreeAgents
        {
            get => _freeAgents;
            set => SetAndRaise(ref _freeAgents, value);
        }

        public int MissedCalls
        {
            get => _missedCalls;
            set => SetAndRaise(ref _missedCalls, value);
        }

        public int UnansweredCalls
        {
            get => _unansweredCalls;
            set => SetAndRaise(ref _unansweredCalls, value);
        }

        public int AverageWaitingTime
        {
            get => _averageWaitingTime;
            set => SetAndRaise(ref _averageWaitingTime, value);
        }

        public int TotalCalls
        {
            get => _totalCalls;
            set => SetAndRaise(ref _totalCalls, value);
        }


        // -------------------

        public UciQueueStatisticsProxy( UciQueueStatistics uciQueueStatistics )
        {
            // -----------------------------
            CallersInQueue = uciQueueStatistics.CallersInQueue;
            // Current values are copied before subscribing, so bindings show the model's numbers
            // from construction on without waiting for a change.
            FreeAgents = uciQueueStatistics.FreeAgents;
            MissedCalls = uciQueueStatistics.MissedCalls;
            UnansweredCalls = uciQueueStatistics.UnansweredCalls;
            AverageWaitingTime = uciQueueStatistics.AverageWaitingTime;
            TotalCalls = uciQueueStatistics.TotalCalls;

            // -----------------------------
            var callersInQueueRefresher = uciQueueStatistics.CallersInQueueChanged.Subscribe(callersInQueue => CallersInQueue = callersInQueue);
            // Each emitted value is assigned as it arrives. Nothing here switches threads, so
            // PropertyChanged fires on whatever thread the model's stream emits on.
            var freeAgentsRefresher = uciQueueStatistics.FreeAgentsChanged.Subscribe(freeAgents => FreeAgents = freeAgents);
            var missedCallsRefresher = uciQueueStatistics.MissedCallsChanged.Subscribe(missedCalls => MissedCalls = missedCalls);
            var unansweredCallsRefresher = uciQueueStatistics.UnansweredCallsChanged.Subscribe(unansweredCalls => UnansweredCalls = unansweredCalls);
            var averageWaitingTimeRefresher = uciQueueStatistics.AverageWaitingTimeChanged.Subscribe(averageWaitingTime => AverageWaitingTime = averageWaitingTime);
            var totalCallsRefresher = uciQueueStatistics.TotalCallsChanged.Subscribe(totalCalls => TotalCalls = totalCalls);

            // -----------------------------
            _cleanUp = Disposable.Create(() =>
            {
                // Disposable.Create runs this action at most once, so calling Dispose repeatedly
                // does nothing more.
                callersInQueueRefresher.Dispose();
                freeAgentsRefresher.Dispose();
                missedCallsRefresher.Dispose();
                unansweredCallsRefresher.Dispose();
                averageWaitingTimeRefresher.Dispose();
                totalCallsRefresher.Dispose();
            });
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
