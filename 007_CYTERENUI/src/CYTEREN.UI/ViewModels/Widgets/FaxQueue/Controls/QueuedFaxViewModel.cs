/*
 * Presents one queued fax as a row. The domain QueuedFax is wrapped in a proxy, and changes to the
 * proxy's Info and OutgoingFaxState are turned into the read-only Info, IsSending and IsFailed
 * properties on the given scheduler, which defaults to the main thread. Two commands ask the fax
 * queue service to delete the fax or send it again manually, both by the fax's Id. The three
 * subscriptions, both commands and the proxy are owned here and released in Dispose.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Fax;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.FaxQueue.Controls;

public class QueuedFaxViewModel : DisposableReactiveObject
{
    private readonly QueuedFaxProxy _queuedFaxProxy;

    private bool _disposed;

    private readonly IDisposable? _infoSubscribe;
    private readonly IDisposable? _isSendingSubscribe;
    private readonly IDisposable? _isFailedSubscribe;

    [ObservableAsProperty]
    public string? Info { get; }

    [ObservableAsProperty]
    public bool IsSending { get; }

    [ObservableAsProperty]
    public bool IsFailed { get; }

    public string? FilePath => _queuedFaxProxy.FilePath;

    public string? FaxNumber => _queuedFaxProxy.FaxNumber;

    public DateTime Timestamp => _queuedFaxProxy.Timestamp;

    public ReactiveCommand<Unit, Unit> CommandRemoveQueuedFax { get; }

    public ReactiveCommand<Unit, Unit> CommandSendQueuedFaxManually { get; }

    public QueuedFaxViewModel(
        QueuedFax queuedFax,
        IFaxQueueService? faxQueueService = null,
        IScheduler? scheduler = null)
    {
        faxQueueService ??= Locator.Current.GetService<IFaxQueueService>();

        _queuedFaxProxy = new QueuedFaxProxy(queuedFax);


        _infoSubscribe = this
            .WhenAnyValue(x => x._queuedFaxProxy.Info)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.Info);

        // Sending and SentSuccessful both count as sending, so a fax that was already sent
        // successfully still shows as busy and keeps the delete command disabled.
        _isSendingSubscribe = this
            .WhenAnyValue(x => x._queuedFaxProxy.OutgoingFaxState)
            .Select(faxState => faxState is
                OneHubOutgoingFaxState.Sending or OneHubOutgoingFaxState.SentSuccessful)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsSending);

        // Only these three end states count as failed; any other state, including the sending
        // ones, leaves IsFailed false.
        _isFailedSubscribe = this
            .WhenAnyValue(x => x._queuedFaxProxy.OutgoingFaxState)
            .Select(faxState => faxState is
                OneHubOutgoingFaxState.Aborted or
                OneHubOutgoingFaxState.NotTransmittedFilesizeExceeded or
                OneHubOutgoingFaxState.NotTransmittedMaxRetriesExceeded)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsFailed);

        // Delete is allowed only while IsSending is false, so it depends on the state mapping
        // above.
        var canExecuteDeleteFax = this.WhenAnyValue(
            x => x.IsSending,
            isSending => !isSending);

        // A manual resend is offered only after the retry limit is exceeded; an aborted fax or one
        // whose file is too large cannot be resent from here.
        var canExecuteSendManually = this
            .WhenAnyValue(x => x._queuedFaxProxy.OutgoingFaxState)
            .Select(faxState => faxState is OneHubOutgoingFaxState.NotTransmittedMaxRetriesExceeded);

        // Both commands use the Id of the QueuedFax passed to the constructor, not a value read
        // back from the proxy.
        CommandRemoveQueuedFax = ReactiveCommand.CreateFromTask(() =>
        {
            return faxQueueService.DeleteQueuedFaxAsync(queuedFax.Id);
        }, canExecuteDeleteFax);

        CommandSendQueuedFaxManually = ReactiveCommand.CreateFromTask(() =>
        {
            return faxQueueService.SendQueuedFaxManuallyAsync(queuedFax.Id);
        }, canExecuteSendManually);
    }

    /// <summary>
    /// The subscriptions are disposed before the proxy they observe. The _disposed flag makes a
    /// second call skip this block, while base.Dispose still runs every time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _infoSubscribe?.Dispose();
                _isSendingSubscribe?.Dispose();
                _isFailedSubscribe?.Dispose();

                CommandRemoveQueuedFax?.Dispose();

                CommandSendQueuedFaxManually?.Dispose();

                _queuedFaxProxy?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
