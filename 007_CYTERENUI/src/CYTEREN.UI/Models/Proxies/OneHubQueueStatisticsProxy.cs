/*
 * Mirrors six queue counters for binding. Each value is copied from the statistics model and then
 * kept current by its own change-stream subscription. The six subscriptions are wrapped in a
 * single disposable whose action disposes them in declaration order. Rx runs that action only
 * once, so repeated Dispose calls do nothing further.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Queue.Models;

namespace CYTEREN.UI.Models.Proxies;

public class OneHubQueueStatisticsProxy : AbstractNotifyPropertyChanged, IDisposable
{
   private readonly IDisposable _cleanUp;

   private int _callersInQueue;
   public int CallersInQueue
   {
      get => _callersInQueue;
      set => SetAndRaise(ref _callersInQueue, value);
   }

   private int _freeAgents;
   public int FreeAgents
   {
      get => _freeAgents;
      set => SetAndRaise(ref _freeAgents, value);
   }

   private int _missedCalls;
   public int MissedCalls
   {
      get => _missedCalls;
      set => SetAndRaise(ref _missedCalls, value);
   }

   private int _unansweredCalls;
   public int UnansweredCalls
   {
      get => _unansweredCalls;
      set => SetAndRaise(ref _unansweredCalls, value);
   }

   /// <summary>
   /// Holds the model's integer exactly as given; no unit conversion happens here.
   /// </summary>
   private int _averageWaitingTime;
   public int AverageWaitingTime
   {
      get => _averageWaitingTime;
      set => SetAndRaise(ref _averageWaitingTime, value);
   }

   private int _totalCalls;
   public int TotalCalls
   {
      get => _totalCalls;
      set => SetAndRaise(ref _totalCalls, value);
   }

   public OneHubQueueStatisticsProxy(OneHubQueueStatistics queueStatistics)
   {
      // Seeding before subscribing means the properties hold valid values even if the model never
      // raises a change. SetAndRaise compares with the current value, so a pushed value equal to
      // the seeded one raises nothing.
      CallersInQueue = queueStatistics.CallersInQueue;
      FreeAgents = queueStatistics.FreeAgents;
      MissedCalls = queueStatistics.MissedCalls;
      UnansweredCalls = queueStatistics.UnansweredCalls;
      AverageWaitingTime = queueStatistics.AverageWaitingTime;
      TotalCalls = queueStatistics.TotalCalls;
      var callersInQueueRefresher = queueStatistics.CallersInQueueChanged.Subscribe(callersInQueue => CallersInQueue = callersInQueue);
      var freeAgentsRefresher = queueStatistics.FreeAgentsChanged.Subscribe(freeAgents => FreeAgents = freeAgents);
      var missedCallsRefresher = queueStatistics.MissedCallsChanged.Subscribe(missedCalls => MissedCalls = missedCalls);
      var unansweredCallsRefresher = queueStatistics.UnansweredCallsChanged.Subscribe(unansweredCalls => UnansweredCalls = unansweredCalls);
      var averageWaitingTimeRefresher = queueStatistics.AverageWaitingTimeChanged.Subscribe(averageWaitingTime => AverageWaitingTime = averageWaitingTime);
      var totalCallsRefresher = queueStatistics.TotalCallsChanged.Subscribe(totalCalls => TotalCalls = totalCalls);
      // Each refresher is kept in a local only so that this closure can dispose it.
      _cleanUp = Disposable.Create(() =>
      {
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
