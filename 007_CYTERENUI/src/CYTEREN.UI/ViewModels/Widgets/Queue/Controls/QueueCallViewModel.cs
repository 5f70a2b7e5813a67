/*
 * Presents one queue call for display and grabbing. A proxy wraps the domain call, and Name and
 * Number are copied once at construction. IsConnected and Period are output properties driven by
 * changes on the proxy and delivered on the supplied scheduler or the main thread. CommandGrabCall
 * asks the queue service to grab this call using the proxy's queue and call identifiers. When no
 * queue service is injected, it comes from the Splat locator.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using CYTEREN.Domain.Services.Queue;
using CYTEREN.Domain.Services.Queue.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

public class QueueCallViewModel : DisposableReactiveObject
{
    #region Private Fields

    private readonly IOneHubQueueService _oneHubQueueService;
    private bool _disposed;

    private readonly IDisposable _isConnectedSubscribe;
    private readonly IDisposable _periodSubscribe;

    #endregion

    #region Public Properties

    public OneHubQueueCallProxy QueueCallProxy { get; private set; }

    [ObservableAsProperty]
    public bool IsConnected { get; }

    [ObservableAsProperty]
    public TimeSpan Period { get; }

    public string Name { get; }

    public string Number { get; }

    public ReactiveCommand<Unit, Unit> CommandGrabCall { get; }
    #endregion

    #region Constructors

    public QueueCallViewModel(OneHubQueueCall queueCall, IOneHubQueueService oneHubQueueService = null, IScheduler scheduler = null)
    {
        _oneHubQueueService = oneHubQueueService ?? Splat.Locator.Current.GetService<IOneHubQueueService>();

        QueueCallProxy = new OneHubQueueCallProxy(queueCall);
        Name = queueCall.Name;
        Number = queueCall.Number;

        // IsConnected is true only while the proxy's state equals CallConnected; every other state
        // maps to false.
        _isConnectedSubscribe = this.WhenAnyValue(x => x.QueueCallProxy.QueueCallState)
            .Select(queueCallState => queueCallState == OneHubQueueCallState.CallConnected)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsConnected);

        _periodSubscribe = this.WhenAnyValue(x => x.QueueCallProxy.Period)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.Period);

        CommandGrabCall = ReactiveCommand.CreateFromTask(GrabCallAsync);
    }

    #endregion

    #region Private Methods

    private async Task GrabCallAsync()
    {
        // The ids are read from the proxy when the command runs, which relies on QueueCallProxy
        // still being set; disposal sets it to null.
        await _oneHubQueueService.GrabQueueCallAsync(QueueCallProxy.QueueId, QueueCallProxy.CallId);
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The subscriptions watching QueueCallProxy are ended before the proxy itself is
                // disposed and set to null.
                _isConnectedSubscribe?.Dispose();
                _periodSubscribe?.Dispose();
                CommandGrabCall?.Dispose();
                QueueCallProxy?.Dispose();
                QueueCallProxy = null;
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }

    #endregion
}
