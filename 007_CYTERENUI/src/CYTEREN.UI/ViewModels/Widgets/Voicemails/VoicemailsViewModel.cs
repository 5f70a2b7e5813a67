/*
 * Voicemail list widget that takes entries from the voicemail service's change stream, fills in
 * missing caller names through the contact resolver, wraps each entry as a VoicemailViewModel and
 * binds them into EntryViewModels on the main scheduler. After the first activation, filter
 * changes are throttled and reload the service with the new filter, while CommandLoadEntries loads
 * without a filter. The selected entry is pushed into the shared DetailsViewModel and drives
 * IsDetailsVisible. When contacts change, names are resolved again for the current items.
 * Disposing tears down all subscriptions and also disposes the voicemail service.
 */
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Audio;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.ContactResolver;
using CYTEREN.Domain.Services.Voicemail;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Voicemails.Controls;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive;
using SolvaRia.Utils;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Info;
using System.IO;

namespace CYTEREN.UI.ViewModels.Widgets.Voicemails;

public class VoicemailsViewModel : WidgetViewModel, IContentFilter<VoicemailsFilterViewModel>, IContentInfo<ListContentInfo>
{
    private readonly IVoicemailService _voicemailService;
    private readonly IContactResolverService _contactResolverService;
    private bool _disposed;
    private readonly ReadOnlyObservableCollection<VoicemailViewModel> _entryViewModels;
    private readonly CompositeDisposable _cleanUp = new();

    /// <summary>
    /// Static metadata for this widget type: its title, icon, content kinds, and default and
    /// minimum size.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new AttachableInfo
    {
        Title = LocalizationResource.CommonVoicemailList,
        IconName = "voicemail.svg",
        ImageCategory = ImageCategory.Common,
        WorkspaceFrameContentType = WorkspaceFrameContentType.VoiceList,
        AttachableGroup = AttachableGroup.Telephony,
        AttachableType = AttachableType.Widget,
        WorkspaceFrameContentFilterType = typeof(CYTEREN.UI.Models.Workspace.Filter.VoiceListWorkspaceFrameContentFilter),
        WorkspaceFrameContentInfoType = typeof(ListWorkspaceFrameContentInfo),
        DefaultHeight = 6,
        DefaultWidth = 4,
        MinimalHeight = 3,
        MinimalWidth = 2
    };

    /// <summary>
    /// Bridges the non-generic interface to the typed property. The setter casts, so a filter of
    /// any other type throws InvalidCastException.
    /// </summary>
    ContentFilterViewModel IContentFilter.FilterViewModel
    {
        get => FilterViewModel;
        set => FilterViewModel = (VoicemailsFilterViewModel)value;
    }

    ContentInfo IContentInfo.ContentInfo
    {
        get => ContentInfo;
        set => ContentInfo = (ListContentInfo)value;
    }

    [Reactive] public VoicemailsFilterViewModel? FilterViewModel { get; set; }
    [Reactive] public ListContentInfo? ContentInfo { get; set; }

    [Reactive] public VoicemailViewModel? SelectedEntryViewModel { get; set; }
    [ObservableAsProperty] public bool IsDetailsVisible { get; }
    public VoicemailDetailsViewModel DetailsViewModel { get; }

    public ReadOnlyObservableCollection<VoicemailViewModel> EntryViewModels => _entryViewModels;

    public ReactiveCommand<Unit, Unit> CommandLoadEntries { get; }

    public VoicemailsViewModel(
        IVoicemailService? voicemailService = null, 
        IContactResolverService? contactResolverService = null, 
        IAudioPlayerService? audioPlayerService = null,
        IScheduler? scheduler = null)
    {
        // Track widget creation
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "VoicemailList");
        
        // Services
        _voicemailService = voicemailService ?? Locator.Current.GetService<IVoicemailService>();
        _contactResolverService = contactResolverService ?? Locator.Current.GetService<IContactResolverService>();
        audioPlayerService ??= Locator.Current.GetService<IAudioPlayerService>();
        
        // ViewModels
        DetailsViewModel = new VoicemailDetailsViewModel(_voicemailService);

        // Only non-null selections stop playback here. DetailsViewModel's own subscription also
        // stops playback on every change, including when the selection is cleared.
        this.WhenAnyValue(x => x.SelectedEntryViewModel)
            .WhereNotNull()
            .Subscribe(_ => audioPlayerService.StopAsync())
            .DisposeWith(_cleanUp);

        // Merge re-emits the current filter on first activation, and Switch follows only the
        // latest filter's FilterChanged. SkipUntil drops events raised before activation. Throttle
        // keeps the last value of a burst: three changes within 75 ms give one reload with the
        // third filter.
        var filterObservable = this.WhenAnyValue(vm => vm.FilterViewModel)
            .Merge(ActivatedOnce.Select(_ => FilterViewModel))
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .WhereNotNull()
            .Select(filterViewModel => filterViewModel.FilterChanged)
            .Switch()
            .SkipUntil(ActivatedOnce)
            .Throttle(TimeSpan.FromMilliseconds(75), scheduler ?? RxApp.TaskpoolScheduler);

        // Reloads pass true as the second argument, unlike LoadEntries.
        filterObservable
            .Subscribe(ReloadEntries)
            .DisposeWith(_cleanUp);

        // Names are resolved before wrapping, so each VoicemailViewModel gets the resolved entry.
        // ObserveOn precedes Bind, so the bound collection changes on the UI scheduler.
        // DisposeMany disposes each view model when it is removed or when the pipeline ends.
        _voicemailService
            .Connect()
            .TransformAsync(ResolveNumberToNameAsync)
            .Transform(voiceMail => new VoicemailViewModel(voiceMail, _voicemailService))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .OnItemAdded(entryViewModel =>
            {
                // Selects the first added entry only when nothing is selected yet, and keeps any
                // existing selection.
                SelectedEntryViewModel ??= entryViewModel;
            })
            .Bind(out _entryViewModels)
            .DisposeMany()
            .SubscribeWithErrorLogging(Logger, "Error in voicemails observable pipeline")
            .DisposeWith(_cleanUp);

        // Do runs before ObserveOn, so the details view model is updated on the thread that
        // changed the property, while IsDetailsVisible is set on the main scheduler. A null
        // selection hides the details.
        this
            .WhenAnyValue(x => x.SelectedEntryViewModel)
            .Do((entryViewModel) => DetailsViewModel.SelectedEntryViewModel = entryViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Select(entryViewModel => entryViewModel != null)
            .ToPropertyEx(this, x => x.IsDetailsVisible)
            .DisposeWith(_cleanUp);

        // Runs only after activation and while a filter exists. Items are copied with ToList
        // before awaiting, and they are resolved one at a time, updating names in place on the
        // same entry objects.
        _contactResolverService
            .ContactsUpdated
            .SkipUntil(ActivatedOnce)
            .Where(_ => FilterViewModel != null)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .SelectMany(async _ =>
            {
                foreach (var item in _voicemailService.Items.ToList())
                {
                    await ResolveNumberToNameAsync(item);
                }
                return Unit.Default;
            })
            .SubscribeWithErrorLogging(Logger, "Error resolving names after contacts updated")
            .DisposeWith(_cleanUp);

        CommandLoadEntries = ReactiveCommand.Create(LoadEntries);
    }

    /// <summary>
    /// Returns the same instance it receives. An entry whose participant already has a name is left
    /// untouched, and an empty lookup result leaves Name unchanged.
    /// </summary>
    private async Task<OneHubVoicemailEntry> ResolveNumberToNameAsync(OneHubVoicemailEntry voicemailEntry)
    {
        if (voicemailEntry.RemoteParticipant.Name.HasName()) return voicemailEntry;
        var resolvedName = await _contactResolverService.ResolveNumberToNameAsync(voicemailEntry.RemoteParticipant.Number);
        if (!string.IsNullOrEmpty(resolvedName)) voicemailEntry.Name = resolvedName;
        return voicemailEntry;
    }

    private void ReloadEntries(VoicemailsFilter voicemailsFilter)
    {
        _voicemailService.Load(voicemailsFilter, true);
    }

    /// <summary>
    /// Loads with no filter and false as the second argument.
    /// </summary>
    private void LoadEntries()
    {
        _voicemailService.Load(null, false);
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
                // The service instance is also shared with DetailsViewModel, and it is disposed
                // here with the widget.
                _voicemailService?.Dispose();
                CommandLoadEntries?.Dispose();
                FilterViewModel?.Dispose();
                DetailsViewModel?.Dispose();

                // Cleared after disposal so the property no longer holds the disposed filter.
                FilterViewModel = null;
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
