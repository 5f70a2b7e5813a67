/*
 * Lists redirects for a widget, driven by the change stream of the redirect service. Each redirect
 * passes a filter built from the redirect type chosen in the current filter view model. It is then
 * wrapped in a RedirectViewModel, sorted and bound to Redirects on the main thread scheduler.
 * Replacing FilterViewModel swaps the filter source, and each throttled filter change re-runs the
 * predicate over all items. The widget also opens the redirection settings dialog and describes
 * its workspace placement through AttachableInfo.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Redirect;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.ViewModels.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Redirects.Controls;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.Utils.Extensions;
using CYTEREN.Localization;
using DynamicData;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using Splat;
using CYTEREN.Domain.Services.Redirect.Models;

namespace CYTEREN.UI.ViewModels.Widgets.Redirects;

public class RedirectsViewModel : WidgetViewModel, IContentFilter<RedirectsFilterViewModel>
{
    #region private fields

    private bool _disposed;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Filled by the Bind step of the pipeline; it remains null when no redirect service is
    /// available.
    /// </summary>
    private readonly ReadOnlyObservableCollection<RedirectViewModel> _redirects;

    #endregion

    #region IContentFilter implementation

    /// <summary>
    /// Exposes the typed filter through the non-generic interface; the setter casts, so assigning a
    /// filter of another type throws InvalidCastException.
    /// </summary>
    ContentFilterViewModel? IContentFilter.FilterViewModel { get => FilterViewModel; set => FilterViewModel = (RedirectsFilterViewModel?)value; }

    #endregion

    #region public properties

    [Reactive]
    public RedirectsFilterViewModel? FilterViewModel { get; set; }

    public ReadOnlyObservableCollection<RedirectViewModel> Redirects => _redirects;

    public ReactiveCommand<Unit, Unit> CommandOpenRedirectSettingsDialog { get; }

    private readonly CompositeDisposable _cleanUp = new();
    #endregion

    public RedirectsViewModel(IOneHubRedirectService? oneHubRedirectService = null, IDialogService? dialogService = null, IScheduler? scheduler = null)
    {
        // Records a usage metric naming this widget type on each construction.
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "Redirects");

        oneHubRedirectService ??= Locator.Current.GetService<IOneHubRedirectService>();
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;
        // Switch listens only to the FilterChanged stream of the newest filter view model.
        // Throttle passes a change on only after 75 ms of quiet, so three edits 20 ms apart
        // produce one emission carrying the last redirect type.
        var filterObservable = this.WhenAnyValue(vm => vm.FilterViewModel)
            .WhereNotNull()
            .Select(filterViewModel => filterViewModel.FilterChanged)
            .Switch()
            .Throttle(TimeSpan.FromMilliseconds(75), scheduler ?? RxApp.TaskpoolScheduler)
            .Select(redirectsFilter => redirectsFilter.RedirectType);

        // Without a service the whole list pipeline is skipped.
        if (oneHubRedirectService != null)
        {
            // AutoRefreshOnObservable re-runs filter and sort for a redirect whenever its target
            // changes, which ShouldShowRedirect depends on. The sort puts non-group before group
            // redirects, then numbers without a leading plus before those with one, then shorter
            // before longer, then by text: "45", "123", "+491" come out in that order. Bind runs
            // after ObserveOn, so the bound collection changes on the UI scheduler. DisposeMany
            // disposes each RedirectViewModel when it leaves the list or the pipeline ends.
            oneHubRedirectService.Connect()
                .AutoRefreshOnObservable(redirect => redirect.RedirectTargetChanged)
                .Filter(filterObservable.ObserveOn(scheduler ?? RxApp.TaskpoolScheduler).Select(ShouldShowRedirect))
                .Transform(uciRedirectSetting => new RedirectViewModel(uciRedirectSetting))
                .Sort(SortExpressionComparer<RedirectViewModel>
                    .Ascending(x => x.IsGroupRedirect)
                    .ThenByAscending(x => x.PhoneNumber?.StartsWith("+") ?? false)
                    .ThenByAscending(x => x.PhoneNumber?.Length ?? 0)
                    .ThenByAscending(x => x.PhoneNumber ?? string.Empty))
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _redirects)
                .DisposeMany()
                .SubscribeWithErrorLogging(Logger, "Error in redirects observable pipeline")
                .DisposeWith(_cleanUp);
        }

        CommandOpenRedirectSettingsDialog = ReactiveCommand.Create(OpenRedirectSettingsDialog);
    }

    #region private methods

    /// <summary>
    /// Returns a predicate for the selected type. A redirect of that type shows when its target is
    /// voicemail or has a non-empty phone number. A matching phone redirect with an empty number,
    /// or any redirect of another type, is hidden.
    /// </summary>
    private Func<OneHubRedirect, bool> ShouldShowRedirect(OneHubRedirectType redirectType)
        => redirect =>
        {
            if (redirect.RedirectType == redirectType)
            {
                if (redirect.RedirectTarget.RedirectTargetType == OneHubRedirectTargetType.Voicemail)
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(redirect.RedirectTarget.PhoneNumber))
                {
                    return true;
                }
            }

            return false;
        };

    /// <summary>
    /// Opens the settings dialog directly at the redirection category and section.
    /// </summary>
    private void OpenRedirectSettingsDialog()
    {
        var settingsWindowViewModel = new SettingsViewModel(SettingsCategory.Redirection, SettingsSection.Redirections);
        _dialogService.Show(settingsWindowViewModel, "SettingsViewModel");
    }

    /// <summary>
    /// Disposing _cleanUp ends the list pipeline, which through DisposeMany also disposes the item
    /// view models; the flag keeps this to a single run.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
                CommandOpenRedirectSettingsDialog?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
    #endregion

    #region static definitions

    /// <summary>
    /// Static description used to offer this widget in a workspace: title, icon, telephony group,
    /// filter type and grid sizes, defaulting to 4 wide by 6 high with a minimum of 3 by 4.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new()
    {
        Title = LocalizationResource.CommonRedirectionPlural,
        IconName = "redirect.svg",
        ImageCategory = UI.Various.ImageCategory.Common,
        WorkspaceFrameContentType = WorkspaceFrameContentType.Redirects,
        AttachableGroup = AttachableGroup.Telephony,
        AttachableType = UI.Controls.AttachableType.Widget,
        WorkspaceFrameContentFilterType = typeof(RedirectsWorkspaceFrameContentFilter),
        WorkspaceFrameContentInfoType = null, // no addtitional infos in config, only resource id and instance id need to be provided
        DefaultHeight = 6,
        DefaultWidth = 4,
        MinimalHeight = 4,
        MinimalWidth = 3
    };
    #endregion
}
