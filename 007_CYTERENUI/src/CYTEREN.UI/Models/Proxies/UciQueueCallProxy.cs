/*
 * Wraps a UciQueueCall for binding. It tracks the call's state from UciQueueCallStateChanged and
 * recomputes Period, the time elapsed since the call's reference moment, once per second. Dispose
 * stops both the state subscription and the timer.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Binding;
using CYTEREN.Domain.Models.Uci.IQueue;

namespace CYTEREN.UI.Models.Proxies
{
    public class UciQueueCallProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly UciQueueCall _uciQueueCall;
        private readonly IDisposable _cleanUp;

        private UciQueueCallState _uciQueueCallState;
        private TimeSpan _period;

        public UciQueueCallState UciQueueCallState
        {
            get => _uciQueueCallState;

            set => SetAndRaise(ref _uciQueueCallState, value);
        }

        public TimeSpan Period
        {
            get => _period;

            set => SetAndRaise(ref _period, value);
        }

        public string CallId => _uciQueueCall.CallId;
        public int QueueAccountId => _uciQueueCall.QueueAccountId;
        public string Name => _uciQueueCall.Name;
        public string Number => _uciQueueCall.Number;
        public DateTime IncomingTime => _uciQueueCall.IncomingTime;


        public UciQueueCallProxy(UciQueueCall uciQueueCall)
        {
            _uciQueueCall = uciQueueCall;
            UciQueueCallState = uciQueueCall.UciQueueCallState;
            // Seeds Period at once, because the one-second timer first fires a second after
            // subscribing.
            Period = DateTime.Now - GetTime(uciQueueCall);

            IDisposable uciCallStateRefresher = uciQueueCall.UciQueueCallStateChanged
                .Subscribe(uciQueueCallState => { UciQueueCallState = uciQueueCallState; });

            // Observable.Interval runs on Rx's default scheduler, so Period is set, and
            // PropertyChanged raised, off the constructing thread.
            IDisposable periodRefresher = Observable.Interval(TimeSpan.FromSeconds(1))
                .Select(_ => DateTime.Now - GetTime(uciQueueCall))
                .Subscribe(x => { Period = x; });

            _cleanUp = Disposable.Create(() =>
            {
                uciCallStateRefresher.Dispose();
                periodRefresher.Dispose();
            });
        }

        /// <summary>
        /// Picks the start point for Period from the wrapped call's own state, not from the proxy's
        /// copy: ConnectedTime once the call is Connected or Completed, IncomingTime otherwise. For
        /// example, with the call incoming at 10:00:00, connected at 10:00:30 and now 10:01:00,
        /// Period is 60 s before connection and 30 s after.
        /// </summary>
        private DateTime GetTime(UciQueueCall uciQueueCall)
        {
            switch (uciQueueCall.UciQueueCallState)
            {
                case UciQueueCallState.Connected:
                case UciQueueCallState.Completed:
                    return uciQueueCall.ConnectedTime;
                default:
                    return uciQueueCall.IncomingTime;
            }
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
