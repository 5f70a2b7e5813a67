/*
 * Keeps the address book's folder, search and sort choices in step with a workspace filter object
 * and publishes them as AddressBookFilter values. The constructor loads the stored folder and
 * sort, binds the service's contact folders for display and falls back to the All folder when the
 * selection disappears. Property changes are combined, throttled, written back to the workspace
 * filter, recorded as active filters and pushed into a one-item replay subject.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Contact;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Widgets.AddressBook
{
	public class AddressBookFilterViewModel : ContentFilterViewModel
	{
		private bool _disposed;
		private readonly AddressBookWorkspaceFrameContentFilter _workspaceFrameContentFilter;
		/// <summary>
		/// Replays the latest filter to each new subscriber of FilterChanged, so a listener that
		/// subscribes after the first emission still gets the current filter.
		/// </summary>
		private readonly ISubject<AddressBookFilter?> _filterChanged = new ReplaySubject<AddressBookFilter?>(1);
		private CompositeDisposable _cleanUp = new();

		#region Construction

		public AddressBookFilterViewModel(AddressBookWorkspaceFrameContentFilter workspaceFrameContentFilter, IOneHubContactService? oneHubContactService = null, IScheduler? scheduler = null)
		{
			oneHubContactService = ValidateUtils.EnsureService(oneHubContactService);
			_workspaceFrameContentFilter = workspaceFrameContentFilter;
			// Runs before the pipelines are built, so the stored folder, sort and an empty search
			// term are the first values WhenAnyValue sees.
			SetFilterOptions(workspaceFrameContentFilter);
			oneHubContactService.ConnectContactFolders()
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.Bind(out _contactFolders)
				.Subscribe()
				.DisposeWith(_cleanUp);
			oneHubContactService.ConnectContactFolders()
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.ToCollection()
				.Subscribe(contactFolders =>
				{
					// A null selection, or one whose Id is missing from the latest folder list,
					// becomes All; a folder whose Id still matches keeps its selection.
					if (SelectedContactFolder == null ||
					    contactFolders.All(folder => folder.Id != SelectedContactFolder.Id))
					{
						SelectedContactFolder = OneHubContactFolder.All;
					}
				})
				.DisposeWith(_cleanUp);
			// After 300 ms without changes, the latest filter goes on, and DistinctUntilChanged
			// drops it if it equals the previous one. The workspace filter is updated before the
			// length check, so folder and sort are saved even while the term is too short. For
			// example, "a" is held back, while "" or "ab" passes.
			this.WhenAnyValue(x => x.SelectedContactFolder,
					x => x.SearchTerm,
					x => x.SortBy,
					CreateFilter)
				.ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
				.Throttle(TimeSpan.FromMilliseconds(300), scheduler ?? RxApp.TaskpoolScheduler)
				.DistinctUntilChanged()
				.Do(_ => UpdateContentFilter())
				.Where(filter => string.IsNullOrEmpty(filter.SearchTerm) || filter.SearchTerm.Length is >= 2 or 0)
				.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
				.Do(SetActiveFilters)

				.ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
				.Subscribe(filter => _filterChanged.OnNext(filter))
				.DisposeWith(_cleanUp);
		}

		#endregion

		#region Properties

		[Reactive]
		public OneHubContactFolder? SelectedContactFolder { get; set; }

		[Reactive]
		public string? SearchTerm { get; set; }

		[Reactive]
		public SortBy SortBy { get; set; }

		public override WorkspaceFrameContentFilter WorkspaceFrameContentFilter
		{
			get
			{
				// Syncs before returning, so a read during the 300 ms throttle still sees the
				// current folder and sort.
				UpdateContentFilter();
				return _workspaceFrameContentFilter;
			}
		}

		#endregion

		#region Observables

		public IObservable<AddressBookFilter?> FilterChanged => _filterChanged.AsObservable();

		#endregion

		#region Presented Collections

		private readonly ReadOnlyObservableCollection<OneHubContactFolder> _contactFolders;

		public ReadOnlyObservableCollection<OneHubContactFolder> ContactFolders => _contactFolders;

		#endregion

		#region Protected Methods

		protected override void ResetActiveFilter(ActiveFilterViewModel activeFilterViewModel)
		{
			base.ResetActiveFilter(activeFilterViewModel);

			// Putting the selection back to All also sends a new filter through the property
			// pipeline.
			if (activeFilterViewModel.FilterType == FilterType.Folder)
				SelectedContactFolder = OneHubContactFolder.All;
		}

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

		#region Private Methods

		private void SetFilterOptions(AddressBookWorkspaceFrameContentFilter? workspaceFrameContentFilter)
		{
			if (workspaceFrameContentFilter == null)
				return;
			SelectedContactFolder = workspaceFrameContentFilter.ContactFolder;
			SortBy = workspaceFrameContentFilter.SortBy;
			SearchTerm = string.Empty;
		}

		private AddressBookFilter CreateFilter(OneHubContactFolder? contactFolder, string? searchTerm, SortBy sortBy)
		{
			return new AddressBookFilter(contactFolder, searchTerm, sortBy);
		}

		private void SetActiveFilters(AddressBookFilter listFilter)
		{
			// Non-system folders pass their name and system folders pass null.
			UpdateOrRemoveFilter(FilterType.Folder, listFilter.ContactFolder.FolderType != OneHubContactFolderType.System ? listFilter.ContactFolder.Name : null);
		}

		#endregion

		private void UpdateContentFilter()
		{
			// The search term is not written to the workspace filter, and a null selection is
			// stored as All.
			_workspaceFrameContentFilter.ContactFolder = SelectedContactFolder ?? OneHubContactFolder.All;
			_workspaceFrameContentFilter.SortBy = SortBy;
		}
	}
}
