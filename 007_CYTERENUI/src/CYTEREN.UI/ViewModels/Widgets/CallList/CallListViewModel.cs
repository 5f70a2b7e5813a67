/*
 * Drives a call-list widget. Changes from the current filter view model reload the call list
 * service. The service's journal entries get a chat id and a resolved name, are wrapped in entry
 * view models, and are bound into a read-only collection. The selected entry feeds the details
 * view model and the IsDetailsVisible flag, and the selection is cleared when the list becomes
 * empty. Contact updates re-run name resolution over the service's items. All subscriptions live
 * in one composite disposable that Dispose tears down.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils;
using Splat;
using CYTEREN.Domain.Services.ContactResolver;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.CallList.Controls;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Widgets.CallList;

public class CallListViewModel : WidgetViewModel, IContentFilter<CallListFilterViewModel>, IContentInfo<ListContentInfo>
{
    private bool _disposed;
    private readonly ICallListService _callListService;
    private readonly IContactResolverService _contactResolverService;
    private readonly IOneHubChatService _oneHubChatService;
    private readonly ReadOnlyObservableCollection<CallListEntryViewModel> _entryViewModels;
    /// <summary>
    /// Holds every subscription made in the constructor so that Dispose can end them together
    /// before the properties are reset.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();

    /// <summary>
    /// A dependency that is not passed in is taken from the Splat locator. A non-null scheduler
    /// replaces both the taskpool and the main-thread scheduler in every pipeline.
    /// </summary>
    internal CallListViewModel(
        ICallListService? callListService = null,
        IContactResolverService? contactResolverService = null,
        IOneHubChatService? oneHubChatService = null,
        IScheduler? scheduler = null)
    {
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "CallList");

        _callListService = callListService ?? Locator.Current.GetService<ICallListService>()!;
        _contactResolverService = contactResolverService ?? Locator.Current.GetService<IContactResolverService>()!;
        _oneHubChatService = oneHubChatService ?? Locator.Current.GetService<IOneHubChatService>()!;

        DetailsViewModel = new CallListEntryDetailsViewModel(); // VM needs to exist before it is set if the SelectedEntryViewModel

        // Merging with ActivatedOnce re-emits the current filter at first activation, so a filter
        // assigned earlier is still picked up. Switch keeps only the latest filter's FilterChanged
        // stream. Throttle collapses changes less than 75 ms apart into one reload carrying the
        // last filter.
        this.WhenAnyValue(vm => vm.FilterViewModel)
            .Merge(ActivatedOnce.Select(_ => FilterViewModel))
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .WhereNotNull()
            .Select(filterViewModel => filterViewModel.FilterChanged)
            .Switch()
            .SkipUntil(ActivatedOnce)
            .Throttle(TimeSpan.FromMilliseconds(75), scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(ReloadEntries)
            .DisposeWith(_cleanUp);

        // Each entry is given a chat id, then a name, before it is wrapped. DisposeMany disposes
        // entry view models as they leave the collection. Whenever the count reaches zero the
        // selection is cleared, which also hides the details.
        _callListService.Connect()
            .TransformAsync(SetChatIdAsync)
            .TransformAsync(ResolveNumberToNameAsync)
            .Transform(CreateEntryViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .OnItemAdded(entryViewModel =>
            {
                SelectedEntryViewModel ??= entryViewModel; // Without this first entry is focused but not highlighted
            })
            .Bind(out _entryViewModels)
            .DisposeMany()
            .Count()
            .Where(count => count == 0)
            .Do(_ => SelectedEntryViewModel = null)
            .SubscribeWithErrorLogging(Logger, "Error in call list observable pipeline")
            .DisposeWith(_cleanUp);

        // Each selection change is pushed to the details view model first and then mapped to
        // visibility, so a null selection hides the details.
        this.WhenAnyValue(x => x.SelectedEntryViewModel)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Do(entryViewModel => { DetailsViewModel.SelectedEntryViewModel = entryViewModel; })
            .Select(entryViewModel => entryViewModel is not null)
            .ToPropertyEx(this, x => x.IsDetailsVisible)
            .DisposeWith(_cleanUp);

        // Re-resolves names for all current items when contacts change, but only after first
        // activation and while a filter is set. SelectMany starts one async pass per update, so
        // passes for quick successive updates can run concurrently.
        _contactResolverService.ContactsUpdated
            .SkipUntil(ActivatedOnce)
            .Where(_ => FilterViewModel is not null)
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .SelectMany(async _ =>
            {
                var items = _callListService.Items.ToList(); // copy to avoid flakiness
                foreach (var item in items)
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
    /// Static metadata that describes the widget's title, icon, group, filter and info types, and
    /// its default and minimal size.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new()
    {
        Title = LocalizationResource.CommonCallList,
        IconName = "list.svg",
        ImageCategory = ImageCategory.Common,
        WorkspaceFrameContentType = WorkspaceFrameContentType.CallList,
        AttachableGroup = AttachableGroup.Telephony,
        AttachableType = AttachableType.RegularWidget,
        WorkspaceFrameContentFilterType = typeof(Models.Workspace.Filter.CallListWorkspaceFrameContentFilter),
        WorkspaceFrameContentInfoType = typeof(Models.Workspace.Info.ListWorkspaceFrameContentInfo),
        DefaultHeight = 10,
        DefaultWidth = 14,
        MinimalHeight = 6,
        MinimalWidth = 12
    };

    [Reactive] public CallListFilterViewModel? FilterViewModel { get; set; }

    [Reactive] public ListContentInfo? ContentInfo { get; set; }

    [Reactive] public CallListEntryViewModel? SelectedEntryViewModel { get; set; }
    [ObservableAsProperty] public bool IsDetailsVisible { get; }
    public CallListEntryDetailsViewModel DetailsViewModel { get; private set; }

    public ReadOnlyObservableCollection<CallListEntryViewModel> EntryViewModels => _entryViewModels;

    public ReactiveCommand<Unit, Unit> CommandLoadEntries { get; }

    /// <summary>
    /// The cast throws for a filter of another type. A null passes through and clears the filter.
    /// </summary>
    ContentFilterViewModel? IContentFilter.FilterViewModel
    {
        get => FilterViewModel;
        set => FilterViewModel = (CallListFilterViewModel)value!;
    }

    /// <summary>
    /// Same cast rule as the filter: only ListContentInfo or null are accepted.
    /// </summary>
    ContentInfo? IContentInfo.ContentInfo
    {
        get => ContentInfo;
        set => ContentInfo = (ListContentInfo)value!;
    }

    /// <summary>
    /// Returns the entry unchanged if it already has a chat id or has no remote user id. Otherwise
    /// it writes the looked-up id into the same instance and returns it.
    /// </summary>
    private async Task<OneHubJournalEntry> SetChatIdAsync(OneHubJournalEntry journalEntry)
    {
        {
            if (!string.IsNullOrEmpty(journalEntry.ChatId))
            {
                return journalEntry;
            }

            if(string.IsNullOrEmpty(journalEntry.RemoteParticipant.UserId))
            {
                return journalEntry;
            }

            var chatId = await _oneHubChatService.GetChatIdAsync(journalEntry.RemoteParticipant.UserId);

            journalEntry.ChatId = chatId;
        }

        return journalEntry;
    }

    /// <summary>
    /// Skips entries whose participant name already HasName. Otherwise it looks up the number and
    /// assigns Name only for a non-empty result, so a failed lookup keeps the current value.
    /// </summary>
    private async Task<OneHubJournalEntry> ResolveNumberToNameAsync(OneHubJournalEntry journalEntry)
    {
        {
            if (journalEntry.RemoteParticipant.Name.HasName())
            {
                return journalEntry;
            }

            var name = await _contactResolverService.ResolveNumberToNameAsync(journalEntry.RemoteParticipant.Number);
            if (!string.IsNullOrEmpty(name))
            {
                journalEntry.Name = name;
            }
        }

        return journalEntry;
    }

    private CallListEntryViewModel CreateEntryViewModel(OneHubJournalEntry journalEntry)
    {
        return new CallListEntryViewModel(journalEntry, _callListService);
    }

    /// <summary>
    /// Called with the throttled filter; clear: true asks the service to replace its items rather
    /// than add to them.
    /// </summary>
    private void ReloadEntries(CallListFilter? callListFilter)
    {
        _callListService.Load(callListFilter, clear: true);
    }

    /// <summary>
    /// Unlike ReloadEntries, this passes no filter and leaves the clear argument at its default.
    /// </summary>
    private void LoadEntries()
    {
        Logger.Debug("CallList command LoadEntries");

        _callListService.Load(null);
    }

    /// <summary>
    /// The _disposed flag makes repeated calls skip straight to the base. Subscriptions are
    /// disposed before the properties are nulled, so resetting FilterViewModel and
    /// SelectedEntryViewModel no longer triggers reloads or detail updates.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
                _callListService?.Dispose();
                CommandLoadEntries?.Dispose();
                FilterViewModel?.Dispose();
                DetailsViewModel?.Dispose();
                FilterViewModel = null;
                SelectedEntryViewModel = null;
                ContentInfo = null;
                DetailsViewModel = null;
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
