/*
 * Fax list widget view model. It turns a fax list service's entries into FaxListEntryViewModel
 * rows and reloads them whenever the filter view model publishes a new filter. Each entry is first
 * given a chat id and a resolved contact name, then wrapped and bound on the main thread. When
 * contacts change, names are resolved again for the current entries. LoadEntriesCommand loads
 * again without a filter or reset. All subscriptions share one CompositeDisposable that Dispose
 * releases.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.ContactResolver;
using CYTEREN.Domain.Services.Fax;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.FaxList.Controls;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Widgets.FaxList;

public class FaxListViewModel : WidgetViewModel, IContentFilter<FaxListFilterViewModel>, IContentFilter, IContent, IDisposable
{
    private readonly IFaxListService _faxListService;

    private readonly IContactResolverService _contactResolverService;

    private readonly IOneHubChatService _oneHubChatService;

    /// <summary>
    /// Collects every pipeline subscription, so Dispose can release them together.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

    private bool _disposed;

    private readonly ReadOnlyObservableCollection<FaxListEntryViewModel>? _faxList;

    /// <summary>
    /// Static metadata shared by all instances. It ties the FaxList content type to
    /// FaxListWorkspaceFrameContentFilter and gives the default and minimal sizes.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new AttachableInfo
	{
		Title = LocalizationResource.CommonFaxList,
        IconName = "fax_list.svg",
		ImageCategory      = ImageCategory.Common,
		WorkspaceFrameContentType     = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType.FaxList,
		AttachableGroup = AttachableGroup.Telephony,
		AttachableType     = AttachableType.Widget,
		WorkspaceFrameContentFilterType = typeof(FaxListWorkspaceFrameContentFilter),
		WorkspaceFrameContentInfoType = null,
		DefaultHeight = 6,
		DefaultWidth = 4,
		MinimalHeight = 3,
		MinimalWidth = 2,
    };
    
	[Reactive]
	public FaxListFilterViewModel? FilterViewModel { get; set; }

	ContentFilterViewModel? IContentFilter.FilterViewModel
	{
		get
		{
			return FilterViewModel;
		}
		set
		{
			// The cast throws InvalidCastException for any filter view model of another type,
			// while null is accepted.
			FilterViewModel = (FaxListFilterViewModel?)value;
		}
	}

	public ReadOnlyObservableCollection<FaxListEntryViewModel>? FaxList => _faxList;

	public ReactiveCommand<Unit, Unit> LoadEntriesCommand { get; }

	public FaxListViewModel(IFaxListService? faxListService = null, IContactResolverService? contactResolverService = null, IOneHubChatService? oneHubChatService = null, IScheduler? scheduler = null)
	{
		SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "FaxList");
		_faxListService = faxListService ?? Locator.Current.GetService<IFaxListService>()!;
		_contactResolverService = contactResolverService ?? Locator.Current.GetService<IContactResolverService>()!;
		_oneHubChatService = oneHubChatService ?? Locator.Current.GetService<IOneHubChatService>()!;
		// The first activation re-emits the current filter view model. Switch then follows only
		// the newest instance's FilterChanged, whose replay hands over its last filter. Filters
		// before the first activation are skipped, and within 75 ms only the last one triggers a
		// reload.
		this.WhenAnyValue((FaxListViewModel vm) => vm.FilterViewModel)
			.Merge(ActivatedOnce.Select((bool _) => FilterViewModel))
			.ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
			.WhereNotNull()
			.Select((FaxListFilterViewModel filterViewModel) => filterViewModel.FilterChanged)
			.Switch()
			.SkipUntil(ActivatedOnce)
			.Throttle(TimeSpan.FromMilliseconds(75.0), scheduler ?? RxApp.TaskpoolScheduler)
			.Subscribe(ReloadEntries)
			.DisposeWith(_cleanUp);
		// The entry pipeline is built only when a fax list service is available.
		if (_faxListService != null)
		{
			// Entries pass through chat id lookup, then name resolution, then wrapping.
			// DisposeMany disposes each row view model when it leaves the collection, and pipeline
			// errors are logged.
			_faxListService.Connect()
				.TransformAsync(SetChatIdAsync)
				.TransformAsync(ResolveNumberToNameAsync)
				.Transform((OneHubFaxEntry faxEntry) => new FaxListEntryViewModel(faxEntry, _faxListService))
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.Bind(out _faxList)
				.DisposeMany()
				.SubscribeWithErrorLogging(WidgetViewModel.Logger, "Error in faxes observable pipeline", null)
				.DisposeWith(_cleanUp);
		}
		// After the first activation, each contacts update resolves names again for a snapshot of
		// the service's items. The snapshot is processed one item at a time.
		_contactResolverService.ContactsUpdated.SkipUntil(ActivatedOnce).ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
			.SelectMany(async (_) =>
			{
				foreach (OneHubFaxEntry item in _faxListService.Items.ToList())
				{
					await ResolveNumberToNameAsync(item);
				}
				return Unit.Default;
			})			
			.SubscribeWithErrorLogging(WidgetViewModel.Logger, "Error resolving names after contacts updated", null)
			.DisposeWith(_cleanUp);
		LoadEntriesCommand = ReactiveCommand.Create(Load);
	}

	private async Task<OneHubFaxEntry> SetChatIdAsync(OneHubFaxEntry faxEntry)
	{
		// The lookup is skipped when a chat id is already set or the remote participant has no
		// user id. Otherwise the same entry object is updated and returned.
		if (!string.IsNullOrEmpty(faxEntry.ChatId) || string.IsNullOrEmpty(faxEntry.RemoteParticipant.UserId))
		{
			return faxEntry;
		}
		string chatId = await _oneHubChatService.GetChatIdAsync(faxEntry.RemoteParticipant.UserId);
		faxEntry.ChatId = chatId;
		return faxEntry;
	}

	private async Task<OneHubFaxEntry> ResolveNumberToNameAsync(OneHubFaxEntry faxEntry)
	{
		// Entries whose participant name passes HasName are returned untouched. An empty resolved
		// name leaves Name unchanged.
		if (faxEntry.RemoteParticipant.Name.HasName())
		{
			return faxEntry;
		}
		string name = await _contactResolverService.ResolveNumberToNameAsync(faxEntry.RemoteParticipant.Number);
		if (!string.IsNullOrEmpty(name))
		{
			faxEntry.Name = name;
		}
		return faxEntry;
	}

	private void ReloadEntries(FaxListFilter faxListFilter)
	{
		// A filter change reloads with reset set to true.
		_faxListService.Load(faxListFilter, reset: true);
	}

	private void Load()
	{
		// LoadEntriesCommand loads with no filter and no reset, unlike ReloadEntries.
		_faxListService.Load(null, false);
	}

	protected override void Dispose(bool disposing)
	{
		if (!_disposed)
		{
			if (disposing)
			{
				// Subscriptions are released first, so the pipelines detach before the service and
				// filter view model they observe are disposed.
				_cleanUp.Dispose();
				LoadEntriesCommand?.Dispose();
				(_faxListService as IDisposable)?.Dispose();
				FilterViewModel?.Dispose();
				FilterViewModel = null;
			}
			_disposed = true;
		}
		base.Dispose(disposing);
	}
}
