/*
 * Holds the redirect-type choice of a redirects widget and keeps it in step with a shared
 * RedirectsWorkspaceFrameContentFilter. The constructor first copies the stored redirect type into
 * SelectedRedirectType. A reactive pipeline then turns every value of that property into a
 * RedirectsFilter, writes the value back into the shared filter object, refreshes the
 * active-filter entry on the main thread, and publishes the filter on the task pool through a
 * one-slot replay subject.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.ViewModels.Widgets.Base;

namespace CYTEREN.UI.ViewModels.Widgets.Redirects;

public sealed class RedirectsFilterViewModel : ContentFilterViewModel
{
    #region Private Members

    private bool _disposed;
    private readonly RedirectsWorkspaceFrameContentFilter _workspaceFrameContentFilter;
    private readonly CompositeDisposable _cleanUp = new();
    /// <summary>
    /// Buffer size 1 means a subscriber that arrives late still receives the most recent filter,
    /// including the one produced during construction.
    /// </summary>
    private readonly ReplaySubject<RedirectsFilter> _filterChanged = new(1);

    #endregion

    #region Public Properties

    public override WorkspaceFrameContentFilter WorkspaceFrameContentFilter
    {
        // Copies the current selection in before returning, so the returned object reflects
        // SelectedRedirectType at the time of the call.
        get
        {
            UpdateContentFilter();
            return _workspaceFrameContentFilter;
        }
    }
    
    [Reactive] public OneHubRedirectType SelectedRedirectType { get; set; }
    
    public IObservable<RedirectsFilter> FilterChanged => _filterChanged.AsObservable();

    #endregion

    #region Constructors

    public RedirectsFilterViewModel(RedirectsWorkspaceFrameContentFilter workspaceFrameContentFilter, IScheduler scheduler = null)
    {
        _workspaceFrameContentFilter = workspaceFrameContentFilter;

        // With a null filter nothing is copied, and SelectedRedirectType keeps the enum's default
        // value.
        SetFilterOptions(workspaceFrameContentFilter);

        // WhenAnyValue emits the current value on subscription, so the seeded type flows through
        // the whole pipeline once straight away. A supplied scheduler replaces both the
        // main-thread hop and the task-pool hop.
        this.WhenAnyValue(x => x.SelectedRedirectType)
            .Select(CreateFilter)
            .Do(_ => UpdateContentFilter())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Do(SetActiveFilters)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(callListFilter => _filterChanged.OnNext(callListFilter))
            .DisposeWith(_cleanUp);
    }

    #endregion

    #region Private Methods

    private void SetFilterOptions(RedirectsWorkspaceFrameContentFilter workspaceFrameContentFilter)
    {
        if (workspaceFrameContentFilter == null)
        {
            return;
        }

        SelectedRedirectType = workspaceFrameContentFilter.RedirectType;
    }

    private RedirectsFilter CreateFilter(OneHubRedirectType redirectType) => new(redirectType);

    private void SetActiveFilters(
        RedirectsFilter redirectsFilter)
    {
        // Labels the custom active-filter entry with the description text of the chosen redirect
        // type.
        UpdateOrRemoveFilter(FilterType.Custom, redirectsFilter.RedirectType.GetEnumDescription());
    }

    private void UpdateContentFilter()
    {
        _workspaceFrameContentFilter.RedirectType = SelectedRedirectType;
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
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

    #endregion
}
