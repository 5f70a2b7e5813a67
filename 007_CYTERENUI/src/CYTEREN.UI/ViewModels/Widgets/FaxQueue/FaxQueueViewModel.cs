/*
 * Shows the fax queue as a widget. Queued faxes from the fax queue service are wrapped in
 * QueuedFaxViewModel items and bound to a read-only collection on the UI scheduler. The "fax"
 * permission drives IsFaxGranted, which in turn enables or disables the command that opens the
 * send-fax dialog. Both subscriptions are created in the constructor and held by one disposable
 * that Dispose releases. Services and the scheduler may be passed in, for example from tests;
 * otherwise they are resolved from Splat's locator.
 */
using DynamicData;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using SolvaRia.Utils.Utils;

using CYTEREN.Domain.Services.Fax;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.FaxQueue.Controls;
using CYTEREN.UI.Various;
using CYTEREN.Utils.Extensions;

using Splat;

using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace CYTEREN.UI.ViewModels.Widgets.FaxQueue;

public class FaxQueueViewModel : WidgetViewModel, IContent, IDisposable
{
    private readonly IDialogService _dialogService;
    private readonly ReadOnlyObservableCollection<QueuedFaxViewModel> _queuedFaxes;
    private readonly IDisposable _cleanUp;
    private bool _disposed;

    [ReactiveUI.Fody.Helpers.ObservableAsProperty]
    public bool IsFaxGranted { get; }

    public ReadOnlyObservableCollection<QueuedFaxViewModel> QueuedFaxes => _queuedFaxes;

    public ReactiveCommand<Unit, Unit> CommandOpenSendFaxDialog { get; }

    public FaxQueueViewModel(IOneHubMeService? oneHubMeService = null, IFaxQueueService? faxQueueService = null, IDialogService? dialogService = null, IScheduler? scheduler = null)
    {
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "FaxQueue");
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;
        oneHubMeService ??= Locator.Current.GetService<IOneHubMeService>();
        faxQueueService ??= Locator.Current.GetService<IFaxQueueService>();

        // Items are wrapped before the switch to the UI scheduler, so only the binding touches the
        // collection on that thread. A change set with more than 25 changes resets the bound
        // collection instead of replaying each change. DisposeMany disposes each wrapper when it
        // leaves the source.
        IDisposable queuedFaxesSubscribe = faxQueueService!.Connect()
            .Transform(queuedFax => new QueuedFaxViewModel(queuedFax))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _queuedFaxes, resetThreshold: 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(Logger, "Error in queued faxes observable pipeline");

        IObservable<bool>? permissionsChanged = oneHubMeService!.PermissionChanged
            .Where(permission => permission.Name == "fax")
            .Select(permission => permission.Granted);

        // StartWith seeds IsFaxGranted with the current permission, so the command's enabled state
        // is right before any permission change event arrives. Change events for other permission
        // names are filtered out above.
        IDisposable permissionsChangedSubscribe = permissionsChanged
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .StartWith(oneHubMeService.IsPermissionGranted("fax"))
            .ToPropertyEx(this, x => x.IsFaxGranted);

        IObservable<bool> canSendFax = this.WhenAnyValue(x => x.IsFaxGranted);

        CommandOpenSendFaxDialog = ReactiveCommand.Create(OpenSendFaxDialog, canSendFax);

        _cleanUp = Disposable.Create(() =>
        {
            queuedFaxesSubscribe.Dispose();
            permissionsChangedSubscribe.Dispose();
        });
    }

    private void OpenSendFaxDialog()
    {
        _dialogService.Show<Dialogs.SendFaxViewModel>("SendFaxViewModel");
    }

    /// <summary>
    /// The _disposed flag makes the owned subscriptions and command be released once even if
    /// Dispose is called repeatedly, while base.Dispose still runs on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                CommandOpenSendFaxDialog?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Static metadata the workspace reads to offer and size this widget: SingleAttach type, a
    /// default of 6 high by 4 wide and a minimum of 3 by 2.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new()
    {
        Title = LocalizationResource.CommonFaxQueue,
        IconName = "fax.svg",
        ImageCategory = ImageCategory.Faxes,
        WorkspaceFrameContentType = WorkspaceFrameContentType.FaxQueue,
        AttachableGroup = AttachableGroup.Telephony,
        AttachableType = AttachableType.SingleAttach,
        DefaultHeight = 6,
        DefaultWidth = 4,
        MinimalHeight = 3,
        MinimalWidth = 2
    };
}
