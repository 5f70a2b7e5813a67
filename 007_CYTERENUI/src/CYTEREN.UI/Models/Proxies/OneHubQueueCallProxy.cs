/*
 * Represents one call waiting in a queue or connected from it. Identity and caller details are
 * copied once, while state and position follow the call's change streams. Period is computed now
 * and then again every second by a timer. It measures from the incoming time while the call waits
 * and from the connected time once the state is CONNECTED. All three subscriptions sit in
 * _cleanUp, so Dispose also stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Queue.Models;

namespace CYTEREN.UI.Models.Proxies;

public class OneHubQueueCallProxy : AbstractNotifyPropertyChanged, IDisposable
{
   private OneHubQueueCallState _queueCallState;
   public OneHubQueueCallState QueueCallState
   {
      get => _queueCallState;
      set => SetAndRaise(ref _queueCallState, value);
   }

   public string CallId { get; }

   public string QueueId { get; }

   private TimeSpan _period;
   public TimeSpan Period
   {
      get => _period;
      set => SetAndRaise(ref _period, value);
   }

   private int _position;
   public int Position
   {
      get => _position;
      // Non-positive positions are stored as int.MaxValue: 0 or -1 become 2147483647 while 3 stays
      // 3, so an unknown position compares greater than any real one.
      set => SetAndRaise(ref _position, value <= 0 ? int.MaxValue : value);
   }

   public string Name { get; }

   public string Number { get; }

   public Dictionary<string, string> BotOutput { get; }

   public DateTime IncomingTime { get; }

   private int _sortPosition;

   private readonly CompositeDisposable _cleanUp = [];

   public OneHubQueueCallProxy(OneHubQueueCall queueCall)
   {
      CallId = queueCall.CallId;
      QueueId = queueCall.QueueId;
      QueueCallState = queueCall.QueueCallState;
      Name = queueCall.Name;
      Number = queueCall.Number;
      BotOutput = queueCall.BotOutput;
      IncomingTime = queueCall.IncomingTime;
      Position = queueCall.Position;
      // Example: incoming 10:00:00, connected 10:02:00 and now 10:02:30 give 2m30s while waiting
      // but 30s once CONNECTED.
      Period = DateTime.Now - GetTime(QueueCallState, queueCall.ConnectedTime, IncomingTime);

      queueCall.QueueCallStateChanged
              .Subscribe(queueCallState => { QueueCallState = queueCallState; })
              .DisposeWith(_cleanUp);

      // Each tick reads the current QueueCallState property, so a state change switches the
      // reference time on the next tick.
      Observable.Interval(TimeSpan.FromSeconds(1))
                .Select(_ => DateTime.Now - GetTime(QueueCallState, queueCall.ConnectedTime, IncomingTime))
                .Subscribe(period => { Period = period; })
                .DisposeWith(_cleanUp);

      queueCall.PositionChanged
               .Subscribe(position => { Position = position; })
               .DisposeWith(_cleanUp);
   }

   /// <summary>
   /// Any state other than CONNECTED falls back to the incoming time.
   /// </summary>
   private DateTime GetTime(OneHubQueueCallState queueCallState, DateTime connectedTime, DateTime incomingTime) =>
      queueCallState switch
      {
         OneHubQueueCallState.CONNECTED => connectedTime,
         _ => incomingTime
      };

   public void Dispose()
   {
      _cleanUp?.Dispose();
   }
}
