/*
 * Lists the calls of one queue that are waiting or ringing. The queue service's call stream is
 * re-filtered whenever a call reports a state change, so a call drops out once its state leaves
 * those two values. Each kept call is wrapped in a proxy, bound on the scheduler into
 * QueueCallProxies, and disposed when removed. GrabCallCommand takes a call id and asks the
 * service to grab that call from this queue.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;

using DynamicData;
using DynamicData.Binding;

using NLog;

using ReactiveUI;

using SolvaRia.Utils.Utils;

using CYTEREN.Domain.Services.Queue;
using CYTEREN.Domain.Services.Queue.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.Utils.Extensions;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

public class QueueCallsQueueTabViewModel : QueueCallsTabViewModel
{
    #region Private Fields

    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly IOneHubQueueService _oneHubQueueService;
    private bool _disposed;

    private readonly IDisposable _queueCallsSubscribe;

    private readonly string _queueId;
    private readonly ReadOnlyObservableCollection<OneHubQueueCallProxy> _queueCallProxies;
    #endregion

    #region Public Properties

    public override string Title => "iQueue";

    public ReadOnlyObservableCollection<OneHubQueueCallProxy> QueueCallProxies => _queueCallProxies;

    public ReactiveCommand<string, Unit> GrabCallCommand { get; }

    #endregion

    #region Constructors

    public QueueCallsQueueTabViewModel(string queueId, IOneHubQueueService oneHubQueueService = null, IScheduler scheduler = null)
    {
        _oneHubQueueService = oneHubQueueService ?? Splat.Locator.Current.GetService<IOneHubQueueService>();
        _queueId = queueId;

        // AutoRefreshOnObservable must come before Filter, so that a state change re-runs the
        // filter for that call; without it, a call whose state moved on would stay listed.
        _queueCallsSubscribe = _oneHubQueueService.ConnectQueueCalls(queueId)
            .AutoRefreshOnObservable(oneHubQueueCall => oneHubQueueCall.QueueCallStateChanged)
            .Filter(oneHubQueueCall => oneHubQueueCall.QueueCallState is OneHubQueueCallState.CallWaiting or OneHubQueueCallState.CallRinging)
            .Transform(uciQueueCall => new OneHubQueueCallProxy(uciQueueCall))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _queueCallProxies)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in queue calls observable pipeline");

        GrabCallCommand = ReactiveCommand.CreateFromTask<string>(GrabCallAsync);
    }

    #endregion

    #region Private Methods

    private async Task GrabCallAsync(string callId)
    {
        // The queue id is the one given to the constructor; only the call id comes from the
        // command parameter.
        await _oneHubQueueService.GrabQueueCallAsync(_queueId, callId);
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _queueCallsSubscribe?.Dispose();
                GrabCallCommand?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }

    #endregion
}
