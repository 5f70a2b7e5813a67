/*
 * Builds the main-window state from several services: visible workspaces become a sorted, bound
 * list of WorkspaceViewModel, and service events drive the selected workspace, notification count,
 * update flag and the quick call manager. The constructor resolves each missing dependency through
 * Splat, creates the child view models, then sets up every subscription on one scheduler and
 * stores it in _cleanUp. Commands pass user actions to the workspace and dialog services, which
 * then report changes back through the same subscriptions. Dispose ends the subscriptions first,
 * then releases the commands and child view models.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Models.Various.Update;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.Services.Update;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Windows;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.ViewModels.Dialogs;
using CYTEREN.UI.ViewModels.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup;
using CYTEREN.UI.ViewModels.FocusArea;
using CYTEREN.UI.ViewModels.OwnPresence;
using CYTEREN.UI.ViewModels.Workspaces;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using SolvaRia.Utils.Utils;
using CYTEREN.Localization;
using Splat;

namespace CYTEREN.UI.ViewModels;

public class FullViewModel : DisposableReactiveObject
{
    #region Fields

    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly IWorkspaceService? _workspaceService;
    private readonly INotificationService? _notificationService;
    private readonly IPhoneService? _phoneService;
    private readonly IDialogService? _dialogService;
    /// <summary>
    /// Holds every subscription made in the constructor, so disposing this one container ends them
    /// all at once.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();

    /// <summary>
    /// Makes the release steps in Dispose run once; later calls skip them but still reach
    /// base.Dispose.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Filled by Bind in the constructor's workspace pipeline; it holds only visible workspaces,
    /// ordered by ascending Position.
    /// </summary>
    private readonly ReadOnlyObservableCollection<WorkspaceViewModel>? _workspaces;

    [Reactive] public OwnPresenceViewModel? OwnPresenceViewModel { get; private set; }
    [Reactive] public QuickCallManagerViewModel? QuickCallManagerViewModel { get; private set; }

    /// <summary>
    /// True when the selected workspace has no Neon frame content; set together with
    /// SelectedWorkspace.
    /// </summary>
    [Reactive]
    public bool LoadNeonViewGlobalRequired { get; private set; }

    [Reactive]
    public bool IsUpdateAvailable { get; private set; }

    [Reactive]
    public WorkspaceViewModel? SelectedWorkspace { get; set; }

    [Reactive]
    public bool IsCreateWorkspacePopupOpen { get; set; }

    /// <summary>
    /// Backed by ToPropertyEx; it stays at its default of 0 when no notification service is
    /// resolved, because the subscription is then skipped.
    /// </summary>
    [ObservableAsProperty] public int NotificationCounter { get; }

    public readonly Uri ImageUriLogo = ImageManager.GetImageUri("logo_full.svg", ImageCategory.Logos);
    #endregion

    #region Properties

    public ReadOnlyObservableCollection<WorkspaceViewModel>? Workspaces => _workspaces;
    public QuickSearchViewModel QuickSearchViewModel { get; private set; }
    public TopBarVipsViewModel TopBarVipsViewModel { get; private set; }
    public FocusAreaViewModel FocusAreaViewModel { get; private set; }
    public CreateWorkspaceViewModel CreateWorkspaceViewModel { get; }
    public QuickAudioViewModel QuickAudioViewModel { get; }

    #endregion

    #region Commands

    public ReactiveCommand<WorkspaceViewModel, Unit> CommandEditWorkspace { get; }
    public ReactiveCommand<WorkspaceViewModel, Unit> CommandDeleteWorkspace { get; }
    public ReactiveCommand<WorkspaceViewModel, Unit> CommandWorkspaceMovePositionUp { get; }
    public ReactiveCommand<WorkspaceViewModel, Unit> CommandWorkspaceMovePositionDown { get; }
    public ReactiveCommand<WorkspaceViewModel, Unit> CommandSetSelectedWorkspace { get; }
    public ReactiveCommand<Unit, Unit> CommandOpenSettingsDialog { get; }
    public ReactiveCommand<Unit, Unit> CommandOpenHelpAreaLink { get; }
    public ReactiveCommand<Unit, Unit> CommandOpenCreateSupportPackageDialog { get; }
    public ReactiveCommand<Unit, Unit> CommandOpenAboutDialog { get; }

    #endregion

    #region Constructors

    /// <summary>
    /// Every dependency is optional. A null argument falls back to the Splat locator, or to
    /// EnsureService for the workspace service. A supplied scheduler replaces
    /// RxApp.MainThreadScheduler in every ObserveOn below. searchService and callListService are
    /// passed on as given, and QuickAudioViewModel gets the phoneService argument rather than the
    /// located fallback.
    /// </summary>
    public FullViewModel(IWorkspaceService? workspaceService = null, INotificationService? notificationService = null, IDialogService? dialogService = null, IWindowModeService? windowModeService = null, ISearchService? searchService = null, IPhoneService? phoneService = null, ICallListService? callListService = null, IUpdateService? updateService = null, IScheduler? scheduler = null)
    {
        _workspaceService = workspaceService.EnsureService();
        _notificationService = notificationService ?? Locator.Current.GetService<INotificationService>();
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
        updateService ??= Locator.Current.GetService<IUpdateService>();
        windowModeService ??= Locator.Current.GetService<IWindowModeService>();

        // ViewModels
        QuickSearchViewModel = new(searchService, callListService);
        TopBarVipsViewModel = new();
        QuickCallManagerViewModel = new();
        FocusAreaViewModel = new();

        CreateWorkspaceViewModel = new();
        QuickAudioViewModel = new(phoneService: phoneService, scheduler: scheduler);
        OwnPresenceViewModel = new();

        // The focus area and this view model share one OwnPresenceViewModel instance.
        FocusAreaViewModel.OwnPresenceViewModel = OwnPresenceViewModel;

        #region reset notification counter

        // Only changes to true pass the filter, so opening the popup resets the counter and
        // closing it does nothing.
        this.WhenAnyValue(x => x.FocusAreaViewModel.IsPopupOpen)
            .Where(x => x)
            .Subscribe(_ => ResetNotificationCounter())
            .DisposeWith(_cleanUp);

        #endregion

        #region Workspaces

        // Hidden workspaces are filtered out before wrapping. AutoRefresh re-sorts the list when a
        // proxy's Position changes, for example from 3 to 1, without the item being removed and
        // added again. DisposeMany disposes a WorkspaceViewModel once it leaves the set, and
        // pipeline errors are logged rather than rethrown.
        _workspaceService.Connect()
            .Filter(workspace => workspace.IsVisible)
            .Transform(workspace => new WorkspaceViewModel(workspace))
            .AutoRefresh(x => x.WorkspaceProxy.Position)
            .Sort(SortExpressionComparer<WorkspaceViewModel>.Ascending(x => x.WorkspaceProxy.Position))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _workspaces)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in workspaces observable pipeline")
            .DisposeWith(_cleanUp);

        #endregion

        #region SelectedWorkspaceChanged

        // Nulls and repeats of the same Id are dropped before the lookup. The service object is
        // then matched by Id to the existing view model in _workspaces, and if no bound view model
        // has that Id, for example a hidden workspace, the event is discarded.
        _workspaceService.SelectedWorkspaceChanged
            .WhereNotNull()
            .DistinctUntilChanged(x => x.Id)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Select(workspace => _workspaces?.FirstOrDefault(viewModel => viewModel.Id == workspace.Id))
            .WhereNotNull()
            .Subscribe(selectedWorkspace =>
            {
                // Assigned before SelectedWorkspace, so anything reacting to the selection change
                // already sees the new flag value.
                LoadNeonViewGlobalRequired = selectedWorkspace?.IsContentPresent(WorkspaceFrameContentType.Neon) != true;
                SelectedWorkspace = selectedWorkspace;
            })
            .DisposeWith(_cleanUp);

        #endregion

        #region NotificationCounter

        // Throttle keeps only the last counter value of a burst, emitted after 150 ms without a
        // new change.
        if (_notificationService != null)
        {
            _notificationService.NotificationCounterChanged
                .Throttle(TimeSpan.FromMilliseconds(150))
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.NotificationCounter)
                .DisposeWith(_cleanUp);
        }

        #endregion

        #region UpdateIndicator

        // Without an update service, IsUpdateAvailable keeps its default of false.
        if (updateService != null)
        {
            updateService.UpdateStateChanged
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Subscribe(OnUpdateStateChanged)
                .DisposeWith(_cleanUp);
        }

        #endregion

        #region WindowModeChanged

        // The null-forgiving operator means the window mode service must be resolvable, either
        // passed in or registered in the locator.
        windowModeService!.WindowModeChanged
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(CreateOrDisposeQuickCallManagerViewModel)
            .DisposeWith(_cleanUp);

        #endregion

        #region CreateWorkspaceViewModel

        // Any signal from the create-workspace view model closes its popup; the value it carries
        // is ignored.
        CreateWorkspaceViewModel.ClosePopupChanged
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(_ => IsCreateWorkspacePopupOpen = false)
            .DisposeWith(_cleanUp);

        #endregion

        #region Commands

        // The commands are built without a canExecute observable, so they are always enabled.
        CommandEditWorkspace = ReactiveCommand.Create<WorkspaceViewModel>(EditWorkspace);
        CommandDeleteWorkspace = ReactiveCommand.Create<WorkspaceViewModel>(DeleteWorkspace);
        CommandWorkspaceMovePositionUp = ReactiveCommand.Create<WorkspaceViewModel>(WorkspaceMovePositionUp);
        CommandWorkspaceMovePositionDown = ReactiveCommand.Create<WorkspaceViewModel>(WorkspaceMovePositionDown);
        CommandSetSelectedWorkspace = ReactiveCommand.Create<WorkspaceViewModel>(SetSelectedWorkspace);
        CommandOpenSettingsDialog = ReactiveCommand.Create(OpenSettingsDialog);
        CommandOpenHelpAreaLink = ReactiveCommand.Create(OpenHelpAreaLink);
        CommandOpenCreateSupportPackageDialog = ReactiveCommand.Create(OpenCreateSupportPackageDialog);
        CommandOpenAboutDialog = ReactiveCommand.Create(OpenAboutDialog);

        #endregion
    }

    #endregion

    #region Methods

    /// <summary>
    /// Every state other than Available clears the flag.
    /// </summary>
    private void OnUpdateStateChanged(UpdateState updateState)
    {
        IsUpdateAvailable = updateState == UpdateState.Available;
    }

    private void EditWorkspace(WorkspaceViewModel workspaceViewModel)
    {
        // A null parameter falls back to the currently selected workspace.
        string workspaceId = workspaceViewModel?.Id ?? SelectedWorkspace.Id;

        Tracking.TrackMetrics("WorkspaceEdit");
        Tracking.TrackMetrics("WorkspaceCount", _workspaces?.Count);

        // The setup view model gets this class's workspace service, so its edits go to the same
        // source the workspace list observes.
        WorkspaceSetupViewModel workspaceSetupViewModel = new(workspaceId: workspaceId, workspaceService: _workspaceService);

        _dialogService!.ShowCustom(workspaceSetupViewModel, nameof(WorkspaceSetupViewModel));

        // Selects whatever WorkspaceId the setup view model holds once the ShowCustom call has
        // returned.
        _workspaceService!.SetSelectedWorkspace(workspaceSetupViewModel.WorkspaceId);
    }

    private void DeleteWorkspace(WorkspaceViewModel workspaceViewModel)
    {
        Tracking.TrackMetrics("WorkspaceDelete");

        // The message shows the workspace title inserted into the localized text. Only an explicit
        // true deletes; false and null, such as a dismissed dialog, leave the workspace in place.
        bool? result = _dialogService!.ShowMessage(string.Format(format: LocalizationResource.DeleteWorkspaceMessage, arg0: workspaceViewModel.WorkspaceProxy.Title), string.Empty, null, LocalizationResource.CommonDelete, null, true);
        if (result == true)
        {
            _workspaceService!.DeleteWorkspace(workspaceViewModel.Id);
        }
    }

    /// <summary>
    /// Moves the workspace one step up in the order through the service, identified by Id.
    /// </summary>
    private void WorkspaceMovePositionUp(WorkspaceViewModel workspaceViewModel) => _workspaceService!.MoveWorkspacePosition(workspaceViewModel.Id, WorkspaceMoveDirection.Up);

    private void WorkspaceMovePositionDown(WorkspaceViewModel workspaceViewModel) => _workspaceService!.MoveWorkspacePosition(workspaceViewModel.Id, WorkspaceMoveDirection.Down);

    /// <summary>
    /// SelectedWorkspace is not assigned here; the subscription on SelectedWorkspaceChanged sets it
    /// once the service reports the new selection.
    /// </summary>
    private void SetSelectedWorkspace(WorkspaceViewModel workspaceViewModel) => _workspaceService!.SetSelectedWorkspace(workspaceViewModel.Id);

    /// <summary>
    /// Each dialog is opened by its view-model type together with a matching string key.
    /// </summary>
    private void OpenSettingsDialog() => _dialogService!.Show<SettingsViewModel>("SettingsViewModel");

    /// <summary>
    /// Opens the help page through ProcessUtils; no dialog is involved.
    /// </summary>
    private void OpenHelpAreaLink() => ProcessUtils.OpenUrl("https://knowledge.vendor.example/x/C4A9F");

    private void OpenCreateSupportPackageDialog() => _dialogService!.Show<CreateSupportPackageViewModel>("CreateSupportPackageViewModel");

    private void OpenAboutDialog() => _dialogService!.Show<AboutViewModel>("AboutViewModel");

    /// <summary>
    /// Relies on the notification service being present; the null-forgiving operator gives no
    /// fallback.
    /// </summary>
    private void ResetNotificationCounter() => _notificationService!.ResetNotificationCounter();

    /// <summary>
    /// Compact mode disposes the current instance and returns. Any other mode builds a new instance
    /// from the resolved phone and dialog services.
    /// </summary>
    private void CreateOrDisposeQuickCallManagerViewModel(WindowMode windowMode)
    {
        if (windowMode == WindowMode.Compact)
        {
            QuickCallManagerViewModel?.Dispose();
            return;
        }

        QuickCallManagerViewModel = new QuickCallManagerViewModel(phoneService: _phoneService, dialogService: _dialogService);
    }

    /// <summary>
    /// Subscriptions are disposed before the commands and child view models they target. The
    /// children are then set to null, and base.Dispose runs on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();

                CommandEditWorkspace?.Dispose();
                CommandDeleteWorkspace?.Dispose();
                CommandWorkspaceMovePositionUp?.Dispose();
                CommandWorkspaceMovePositionDown?.Dispose();
                CommandSetSelectedWorkspace?.Dispose();
                CommandOpenSettingsDialog?.Dispose();
                CommandOpenHelpAreaLink?.Dispose();
                CommandOpenCreateSupportPackageDialog?.Dispose();
                CommandOpenAboutDialog?.Dispose();

                OwnPresenceViewModel?.Dispose();
                QuickSearchViewModel?.Dispose();
                QuickCallManagerViewModel?.Dispose();
                FocusAreaViewModel?.Dispose();

                OwnPresenceViewModel = null;
                QuickSearchViewModel = null;
                QuickCallManagerViewModel = null;
                FocusAreaViewModel = null;
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
