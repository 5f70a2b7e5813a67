/*
 * Drives the compact window. It builds child view models that all receive the same scheduler
 * argument, and it derives call, notification and shrink-suppression state from services through
 * Rx pipelines. Pinning, switching to full mode and window closing are exposed as commands.
 * Dependencies come from the constructor arguments or, when those are null, from Splat's Locator.
 * Constructor subscriptions are gathered in _cleanUp and released in Dispose together with several
 * child view models and the commands.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Search;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Windows;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Dialogs.Messages;
using CYTEREN.UI.ViewModels.FocusArea;
using CYTEREN.UI.ViewModels.OwnPresence;
using CYTEREN.Utils.AppBar;

namespace CYTEREN.UI.ViewModels;

public class CompactViewModel : DialogViewModel
{
    /// <summary>
    /// Makes Dispose run its cleanup at most once.
    /// </summary>
    private bool _disposed;
    private readonly IDialogService _dialogService;
    private readonly IWindowModeService _windowModeService;
    private readonly INotificationService _notificationService;

    /// <summary>
    /// The same instance is also handed to FocusAreaViewModel in the constructor.
    /// </summary>
    [Reactive] public OwnPresenceViewModel OwnPresenceViewModel { get; private set; }

    /// <summary>
    /// Changed only by Pin and Unpin, and feeds SuppressShrink.
    /// </summary>
    [Reactive] public bool IsPinned { get; private set; }

    /// <summary>
    /// Set from outside; each time it turns false, quick search suggestions are cleared.
    /// </summary>
    [Reactive] public bool IsActive { get; set; }

    /// <summary>
    /// True while the phone service reports more than zero ongoing calls; stays false when no phone
    /// service is available.
    /// </summary>
    [ObservableAsProperty] public bool IsCallOngoing { get; }

    [ObservableAsProperty] public int NotificationCounter { get; }

    /// <summary>
    /// True when any of five conditions holds; for example, pinned with no call and every popup
    /// closed still gives true.
    /// </summary>
    [ObservableAsProperty] public bool SuppressShrink { get; }

    public QuickSearchViewModel QuickSearchViewModel { get; }

    public TopBarVipsViewModel TopBarVipsViewModel { get; }

    public QuickCallManagerViewModel QuickCallManagerViewModel { get; }

    public FocusAreaViewModel FocusAreaViewModel { get; }

    public QuickAudioViewModel QuickAudioViewModel { get; }

    public ReactiveCommand<Unit, Unit> CommandSwitchToFullMode { get; }

    public ReactiveCommand<Window, Unit> CommandPin { get; }

    public ReactiveCommand<Unit, Unit> CommandUnpin { get; }

    public ReactiveCommand<CancelEventArgs, Unit> CommandOnViewClosing { get; }

    public Uri ImageUriLogo { get; } = ImageManager.GetImageUri("logo_full.svg", ImageCategory.Logos);

    /// <summary>
    /// Holds every subscription made in the constructor.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="phoneService">Instance of phone service to use or null to let locator resolve it.</param>
    /// <param name="callListService">Instance of call list service to use or null to let locator resolve it.</param>
    /// <param name="searchService">Instance of search service to use or null to let locator resolve it.</param>
    /// <param name="notificationService">Instance of notification service to use or null to let locator resolve it.</param>
    /// <param name="dialogService">Instance of dialog service to use or null to let locator resolve it.</param>
    /// <param name="windowModeService">Instance of app state service to use or null to let locator resolve it.</param>
    /// <param name="scheduler">Instance of scheduler to use or null to use default (RxApp.MainThreadScheduler).</param>
    public CompactViewModel(
        IPhoneService phoneService = null,
        ICallListService callListService = null,
        ISearchService searchService = null,
        INotificationService notificationService = null,
        IDialogService dialogService = null,
        IWindowModeService windowModeService = null,
        IScheduler scheduler = null)
    {
        // Each dependency is taken from the matching argument first and from the Locator only when
        // that argument is null.
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
        _windowModeService = windowModeService ?? Locator.Current.GetService<IWindowModeService>();
        _notificationService = notificationService ?? Locator.Current.GetService<INotificationService>();
        // Written back to the parameter so QuickAudioViewModel and the IsCallOngoing pipeline
        // share one instance; it can still be null, which the check below handles.
        phoneService ??= Locator.Current.GetService<IPhoneService>();

        QuickSearchViewModel = new QuickSearchViewModel(searchService, callListService, scheduler: scheduler);
        TopBarVipsViewModel = new TopBarVipsViewModel(scheduler: scheduler);
        QuickCallManagerViewModel = new QuickCallManagerViewModel(scheduler: scheduler);
        FocusAreaViewModel = new FocusAreaViewModel(scheduler: scheduler);
        QuickAudioViewModel = new QuickAudioViewModel(phoneService: phoneService, scheduler: scheduler);
        OwnPresenceViewModel = new OwnPresenceViewModel();
        // Gives the focus area this instance instead of letting it have its own, so both see the
        // same presence state.
        FocusAreaViewModel.OwnPresenceViewModel = OwnPresenceViewModel;

        // Only the opening of the focus area popup resets the counter; closing it does nothing.
        this.WhenAnyValue(x => x.FocusAreaViewModel.IsPopupOpen)
            .Where(isPopupOpen => isPopupOpen)
            .Subscribe(_ => ResetNotificationCounter())
            .DisposeWith(_cleanUp);

        // Combines the latest value of all five sources, so a change in any one recomputes the OR.
        this.WhenAnyValue(
                x => x.IsCallOngoing,
                x => x.FocusAreaViewModel.IsPopupOpen,
                x => x.QuickSearchViewModel.IsPopupOpen,
                x => x.QuickSearchViewModel.IsRedialsPopupOpen,
                x => x.IsPinned,
                (isCallOngoing, isFocusAreaOpen, isQuickSearchOpen, isRedialsOpen, isAnchored) =>
                    isCallOngoing || isFocusAreaOpen || isQuickSearchOpen || isRedialsOpen || isAnchored
            )
            .ToPropertyEx(this, x => x.SuppressShrink)
            .DisposeWith(_cleanUp);

        // Clears quick search suggestions whenever the window loses activation.
        this.WhenAnyValue(x => x.IsActive)
            .Where(isActive => !isActive)
            .Subscribe(_ => QuickSearchViewModel.ClearSuggestions())
            .DisposeWith(_cleanUp);

        // Without a phone service this pipeline is skipped and IsCallOngoing keeps its default of
        // false.
        if (phoneService is not null)
        {
            // A count of 2 maps to true and 0 to false; the value is moved onto the scheduler
            // before the property changes.
            phoneService.OngoingCallsCountChanged
                .Select(x => x > 0)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.IsCallOngoing)
                .DisposeWith(_cleanUp);
        }

        // The null-conditional skips the whole chain when no notification service exists; Throttle
        // forwards only the last value after 150 ms without a new one.
        _notificationService?.NotificationCounterChanged
            .Throttle(TimeSpan.FromMilliseconds(150)) // Bug fix - throttling because of multiple missed call notifications
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.NotificationCounter)
            .DisposeWith(_cleanUp);

        CommandSwitchToFullMode = ReactiveCommand.Create(SwitchToFullMode);
        CommandPin = ReactiveCommand.Create<Window>(Pin);
        CommandUnpin = ReactiveCommand.Create(Unpin);
        CommandOnViewClosing = ReactiveCommand.Create<CancelEventArgs>(OnViewClosing);
    }

    /// <summary>
    /// Runs each time the focus area popup opens.
    /// </summary>
    private void ResetNotificationCounter() => _notificationService.ResetNotificationCounter();

    private void SwitchToFullMode()
    {
        // Closes the floating call manager dialog by name before the mode switch.
        _dialogService.Close("FloatingCallManagerViewModel");
        _windowModeService.SwitchMode(WindowMode.Full);
    }

    /// <summary>
    /// Sets IsPinned before registering, so SuppressShrink turns true, then docks the window as an
    /// app bar on the top edge.
    /// </summary>
    private void Pin(Window window)
    {
        IsPinned = true;
        AppBarHelper.Register(window, AppBarEdge.Top);
    }

    /// <summary>
    /// Reverses Pin: clears the flag and removes the app bar registration.
    /// </summary>
    private void Unpin()
    {
        IsPinned = false;
        AppBarHelper.Unregister();
    }

    /// <summary>
    /// In full mode it returns without touching e, so the close goes ahead. Otherwise it may cancel
    /// based on the confirmation dialog; when the close is not cancelled, it removes the app bar
    /// and calls CloseAll with this view model's name.
    /// </summary>
    private void OnViewClosing(CancelEventArgs e)
    {
        if (_windowModeService.WindowMode == WindowMode.Full)
        {
            return; // Close the complete app
        }

        // Short-circuit: when the close message is suppressed, no dialog is shown and the close
        // goes ahead.
        if (IsCloseMessageRequired() && IsDesiredToClose())
        {
            e.Cancel = true;
            return;
        }

        AppBarHelper.Unregister();
        _dialogService.CloseAll(new[] { nameof(CompactViewModel) });
    }

    /// <summary>
    /// A setting of null or false both mean the message is required.
    /// </summary>
    private static bool IsCloseMessageRequired() => SettingsManager.Settings.SuppressCloseMessage is not true;

    /// <summary>
    /// Reads dialogResult right after ShowDialog returns. A result of true gives false, so the
    /// close continues, while false, or no callback having run, gives true, so the caller cancels.
    /// </summary>
    private bool IsDesiredToClose()
    {
        bool? dialogResult = null;
        _dialogService.ShowDialog<CloseMessageViewModel>(
            nameof(CloseMessageViewModel),
            b => { dialogResult = b; },
            startupPositionOnMainScreen: ScreenPosition.Center);
        return !(dialogResult ?? false);
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Subscriptions are disposed first so no pipeline touches the children after they
                // are disposed.
                _cleanUp.Dispose();
                OwnPresenceViewModel?.Dispose();
                QuickSearchViewModel?.Dispose();
                QuickCallManagerViewModel?.Dispose();
                FocusAreaViewModel?.Dispose();
                CommandSwitchToFullMode?.Dispose();
                CommandPin?.Dispose();
                CommandUnpin?.Dispose();
                CommandOnViewClosing?.Dispose();
            }

            _disposed = true;
        }

        // The base cleanup runs on every call, even when this level has already been disposed.
        base.Dispose(disposing);
    }
}
