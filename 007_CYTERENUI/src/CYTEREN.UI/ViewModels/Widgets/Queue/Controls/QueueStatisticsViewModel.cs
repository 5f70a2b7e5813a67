#nullable enable

using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Queue;
using CYTEREN.Domain.Services.Queue.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using Splat;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

/// <summary>
/// Exposes one queue's statistics as read-only properties that mirror the proxy. Each property is
/// fed by its own subscription, and this view model owns those subscriptions and the proxy.
/// </summary>
public class QueueStatisticsViewModel : DisposableReactiveObject
{
  private bool _disposed;
  /// <summary>
  /// Each field holds the subscription returned by ToPropertyEx. It keeps its property updating
  /// until it is disposed in Dispose.
  /// </summary>
  private readonly IDisposable _missedCallsSubscribe;
  private readonly IDisposable _unansweredCallsSubscribe;
  private readonly IDisposable _callersInQueueSubscribe;
  private readonly IDisposable _freeAgentsSubscribe;
  private readonly IDisposable _averageWaitingTimeSubscribe;
  private readonly IDisposable _totalCallsSubscribe;

  /// <summary>
  /// Gets or sets the QueueStatistics. We need a setter because this is an INotifyPropertyChanged.
  /// </summary>
  [Reactive]
  private OneHubQueueStatisticsProxy QueueStatisticsProxy { get; set; }

  /// <summary>
  /// Gets the number of missed calls in the queue in this day.
  /// </summary>
  [ObservableAsProperty]
  public int MissedCalls => field;

  /// <summary>
  /// Gets the number of unanswered calls in the queue in this day.
  /// </summary>
  [ObservableAsProperty]
  public int UnansweredCalls => field;

  /// <summary>
  /// Gets the number of callers in the queue right now.
  /// </summary>
  [ObservableAsProperty]
  public int CallersInQueue => field;

  /// <summary>
  /// Gets the number free agents for the queue.
  /// </summary>
  [ObservableAsProperty]
  public int FreeAgents => field;

  /// <summary>
  /// Gets the average waiting time for the queue.
  /// </summary>
  [ObservableAsProperty]
  public int AverageWaitingTime => field;

  /// <summary>
  /// Gets the total calls in the queue in this day.
  /// </summary>
  [ObservableAsProperty]
  public int TotalCalls => field;

  /// <summary>
  /// Initializes a new instance of the <see cref="QueueStatisticsViewModel"/> class.
  /// </summary>
  /// <param name="queueId">The queue id.</param>
  /// <param name="oneHubQueueService">The one hub queue service. Tests only.</param>
  /// <param name="scheduler">The scheduler. Tests only.</param>
  public QueueStatisticsViewModel(string queueId, IOneHubQueueService oneHubQueueService = null, IScheduler scheduler = null)
  {
    // Parameter null checks
    oneHubQueueService ??= Locator.Current.GetService<IOneHubQueueService>();

    var queueStatistics = oneHubQueueService.GetQueueStatistics(queueId);

    // The proxy wraps the statistics so that the nested WhenAnyValue paths below get change
    // notifications for each counter.
    this.QueueStatisticsProxy = new OneHubQueueStatisticsProxy(queueStatistics);

    // set properties to the proxy
    _missedCallsSubscribe = this.WhenAnyValue(x => x.QueueStatisticsProxy.MissedCalls)
      .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
      .ToPropertyEx(this, x => x.MissedCalls);

    // Each counter is moved onto the given scheduler, or the main thread by default, before it
    // sets its property. Tests pass a scheduler to control when values arrive.
    _unansweredCallsSubscribe = this.WhenAnyValue(x => x.QueueStatisticsProxy.UnansweredCalls)
      .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
      .ToPropertyEx(this, x => x.UnansweredCalls);

    _callersInQueueSubscribe = this.WhenAnyValue(x => x.QueueStatisticsProxy.CallersInQueue)
      .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
      .ToPropertyEx(this, x => x.CallersInQueue);

    _freeAgentsSubscribe = this.WhenAnyValue(x => x.QueueStatisticsProxy.FreeAgents)
      .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
      .ToPropertyEx(this, x => x.FreeAgents);

    _averageWaitingTimeSubscribe = this.WhenAnyValue(x => x.QueueStatisticsProxy.AverageWaitingTime)
      .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
      .ToPropertyEx(this, x => x.AverageWaitingTime);

    _totalCallsSubscribe = this.WhenAnyValue(x => x.QueueStatisticsProxy.TotalCalls)
      .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
      .ToPropertyEx(this, x => x.TotalCalls);
  }

  protected override void Dispose(bool disposing)
  {
    // Repeated Dispose calls release the subscriptions and proxy only once.
    if (!_disposed)
    {
      // When disposing is false, the managed subscriptions and proxy are left alone.
      if (disposing)
      {
        // The subscriptions are released before the proxy, so no property pipeline is still
        // watching the proxy when it is disposed and cleared.
        _missedCallsSubscribe?.Dispose();
        _unansweredCallsSubscribe?.Dispose();
        _callersInQueueSubscribe?.Dispose();
        _freeAgentsSubscribe?.Dispose();
        _averageWaitingTimeSubscribe?.Dispose();
        _totalCallsSubscribe?.Dispose();

        this.QueueStatisticsProxy?.Dispose();
        this.QueueStatisticsProxy = null;
      }
      _disposed = true;
    }

    // The base class is called on every Dispose call, even when this class has already cleaned up.
    base.Dispose(disposing);
  }
}
