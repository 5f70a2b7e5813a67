/*
 * Dialog view model that mirrors the phone service's call groups as a bound collection of
 * CallGroupViewModel items and closes itself once no call is active. Both subscriptions live in
 * one CompositeDisposable, which is released on dispose.
 */
using DynamicData;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.Utils.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager;

public class FloatingCallManagerViewModel : DialogViewModel
{
    private bool _disposed;
    private readonly ReadOnlyObservableCollection<CallGroupViewModel> _callGroups;
    public ReadOnlyObservableCollection<CallGroupViewModel> CallGroups => _callGroups;


    private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    private readonly CompositeDisposable _cleanUp = [];


    public FloatingCallManagerViewModel(
        IPhoneService phoneService = null,
        IScheduler scheduler = null)
    {
        phoneService ??= Locator.Current.GetService<IPhoneService>();

        // Only a false value closes the dialog, and the close runs on the UI scheduler.
        phoneService.IsCallActiveChanged
            .Where(isCallActive => !isCallActive)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(_ => CloseDialog(true))
            .DisposeWith(_cleanUp);

        // Each added group gets its own CallGroupViewModel. Bind fills _callGroups on the UI
        // scheduler, and DisposeMany disposes the item view models when groups are removed or the
        // pipeline is disposed. Errors are logged through the class logger.
        phoneService.Connect()
        .Transform(callGroup =>
        {
            return new CallGroupViewModel(callGroup);
        })
        .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
        .Bind(out _callGroups)
        .DisposeMany()
        .SubscribeWithErrorLogging(_logger, "Error in call groups observable pipeline")
        .DisposeWith(_cleanUp);
    }

    // IDisposable implementation

    protected override void Dispose(bool disposing)
    {
        // Disposing _cleanUp ends both subscriptions, which also disposes the current group view
        // models.
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
