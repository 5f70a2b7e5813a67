/*
 * Backs the About dialog by loading a license text in the background and mirroring the update
 * service's newest release and update state into bindable properties. The state stream feeds
 * UpdateState, and two further pipelines derive the action-description texts and IsUpdateAvailable
 * from it. The newest-release stream fills UpdateName, UpdateVersion and UpdatePublishDate.
 * CommandNextUpdateAction reads UpdateState at run time to choose between starting a search and
 * handing over to the updater, and CommandSkipUpdate records the shown version as skipped. Dispose
 * releases every subscription and both commands.
 */
using NetSparkleUpdater;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;

using CYTEREN.Domain.Models.Various.Update;
using CYTEREN.Domain.Services.Update;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.Utils.Extensions;
using CYTEREN.Localization;
using CYTEREN.Utils;
using File = System.IO.File;

namespace CYTEREN.UI.ViewModels.Dialogs;

public class AboutViewModel : DialogViewModel
{
    private bool _disposed;
    private readonly IDisposable _newestUpdateSubscribe;
    private readonly IDisposable _updateStateSubscribe;
    private readonly IDisposable _updateActionDescriptionSubscribe;
    private readonly IDisposable _isUpdateAvailableSubscribe;

    private readonly IUpdateService _updateService;
    private readonly IDialogService _dialogService;

     private readonly bool _canUpdate;
     private readonly bool _isUpdateAvailable;
    private readonly UpdateState _updateState;

    [Reactive] public string? Licences { get; private set; }
    [Reactive] public string? UpdateName { get; set; }
    [Reactive] public string? UpdateVersion { get; set; }
    [Reactive] public DateTime? UpdatePublishDate { get; set; }

    [Reactive] public string? CurrentUpdateActionDescription { get; private set; }
    [Reactive] public string? NextUpdateActionDescription { get; private set; }

    [ObservableAsProperty] public bool IsUpdateAvailable { get; }
    [ObservableAsProperty] public bool IsUpdateDownloadOngoing { get; }
    [ObservableAsProperty] public UpdateState UpdateState { get; }

    public bool CanUpdate { get; }
    public ReactiveCommand<Unit, Unit> CommandNextUpdateAction { get; }
    public ReactiveCommand<Unit, Unit> CommandSkipUpdate { get; }
    
    public override DialogType DialogType => DialogType.OverlappedClose;
    /// <summary>
    /// A new DialogProperties object is built on every read, so the title takes the localization
    /// resource value current at that moment.
    /// </summary>
    public override DialogProperties? DialogProperties => 
        new DialogProperties
        {
            Title = LocalizationResource.WindowAboutTitle,
            Width = 800,
            AutoHeight = true
        };

    public AboutViewModel(
        IUpdateService? updateService = null, 
        IDialogService? dialogService = null,
        IScheduler? scheduler = null
    )
    {
        // The update service falls back to the Splat locator when none is injected, while the
        // dialog service goes through ValidateUtils.EnsureService; an injected scheduler replaces
        // both the Rx main-thread and task-pool schedulers below.
        _updateService = updateService ?? Locator.Current.GetService<IUpdateService>();
        _dialogService = ValidateUtils.EnsureService(dialogService);

        var licencesFullPath = CommonUtils.GetBaseDirectoryWithArgument(@"Resources\Licenses.txt");
        // The read does not block the constructor, and Licences stays null until the continuation
        // given to Await assigns the text.
        File.ReadAllTextAsync(licencesFullPath).Await(licences => Licences = licences);

        CanUpdate = _updateService.CanUpdate;
        // Newest-release changes are moved to the UI scheduler before SetNewestUpdate writes the
        // three bound properties.
        _newestUpdateSubscribe = _updateService?.NewestUpdateChanged
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(SetNewestUpdate);

        // ToPropertyEx backs the [ObservableAsProperty] UpdateState, and the two pipelines below
        // watch it through WhenAnyValue, so every state change passes through here first.
        _updateStateSubscribe = _updateService?
            .UpdateStateChanged
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .ToPropertyEx(this, x => x.UpdateState);

        _updateActionDescriptionSubscribe = this.WhenAnyValue(x => x.UpdateState)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Subscribe(SetUpdateActionDescription);

        // The value is true only for NewVersionAvailable; a state of UpdateAvailable, for example,
        // yields false.
        _isUpdateAvailableSubscribe = this.WhenAnyValue(x => x.UpdateState)
            .Select(updateState => updateState == UpdateState.NewVersionAvailable)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsUpdateAvailable);

        // The next-action command is disabled only while the state is IsUpdateAvailable, and every
        // other state leaves it enabled.
        var nextActionCanExecute =
            this.WhenAnyValue(x => x.UpdateState)
                .Select(updateState => updateState != UpdateState.IsUpdateAvailable);

        CommandNextUpdateAction = ReactiveCommand.CreateFromTask(NextUpdateActionAsync, nextActionCanExecute);
        CommandSkipUpdate = ReactiveCommand.Create(SkipUpdate);
    }

    /// <summary>
    /// Only IsUpdateAvailable writes a text into CurrentUpdateActionDescription, and the default
    /// branch clears both texts. The other named states change only NextUpdateActionDescription, so
    /// the current text keeps whatever an earlier state set.
    /// </summary>
    private void SetUpdateActionDescription(UpdateState updateState)
    {
        switch (updateState)
        {
            case UpdateState.NotChecked:
            case UpdateState.IsSearchingForUpdate:
            case UpdateState.NoUpdateAvailable:
            {
                NextUpdateActionDescription = LocalizationResource.AboutUpdateSearch;
                break;
            }
            case UpdateState.IsUpdateAvailable:
            {
                CurrentUpdateActionDescription =
                    LocalizationResource.AboutUpdateLatestUpdateInstalled;
                NextUpdateActionDescription = LocalizationResource.AboutUpdateSearch;
                break;
            }
            case UpdateState.NewVersionAvailable:
            case UpdateState.UpdateAvailable:
            {
                NextUpdateActionDescription = LocalizationResource.AboutUpdateDownload;
                break;
            }
            default:
            {
                CurrentUpdateActionDescription = string.Empty;
                NextUpdateActionDescription = string.Empty;
                break;
            }
        }
    }

    /// <summary>
    /// A null item clears all three release properties, because each null-conditional read then
    /// yields null.
    /// </summary>
    private void SetNewestUpdate(AppCastItem? appCastItem)
    {
        UpdateName = appCastItem?.AppName;
        UpdateVersion = appCastItem?.Version;
        UpdatePublishDate = appCastItem?.PublicationDate;
    }

    /// <summary>
    /// Acts on the state at execution time. NotChecked and NoUpdateAvailable start a check with
    /// argument true, NewVersionAvailable hands over to the updater with both release channels from
    /// settings, and any other state does nothing.
    /// </summary>
    private async Task NextUpdateActionAsync()
    {
        switch (UpdateState)
        {
            case UpdateState.NotChecked:
            case UpdateState.NoUpdateAvailable:
            {
                await _updateService.CheckUpdateAsync(true);
                break;
            }
            case UpdateState.NewVersionAvailable:
            {
                if (_updateService.TryInitializeUpdater(
                        SettingsManager.Settings.AppReleaseChannel, SettingsManager.Settings.UpdaterReleaseChannel))
                {
                    // The main window is closed only after the updater initialized; if
                    // initialization fails, the app stays open and nothing else happens here.
                    _dialogService.MainWindow?.Close();
                }

                break;
            }
        }
    }
    
    /// <summary>
    /// Passes the displayed version to the service and also stores it in settings; UpdateVersion is
    /// null when no release item has been received.
    /// </summary>
    private void SkipUpdate()
    {
        _updateService.SkipAutoUpdateCheckVersion(UpdateVersion);
        SettingsManager.Settings.AutoUpdateCheckSkipVersion = UpdateVersion;
    }

    /// <summary>
    /// The _disposed flag makes the cleanup run only once across repeated calls, while base.Dispose
    /// is still called every time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _newestUpdateSubscribe?.Dispose();
                _updateStateSubscribe?.Dispose();
                _updateActionDescriptionSubscribe?.Dispose();
                _isUpdateAvailableSubscribe?.Dispose();
                
                CommandNextUpdateAction?.Dispose();
                CommandSkipUpdate?.Dispose();
            }
            
            _disposed = true;
        }
        
        base.Dispose(disposing);
    }
}
