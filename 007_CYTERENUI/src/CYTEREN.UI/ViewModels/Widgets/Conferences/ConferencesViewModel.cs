/*
 * Backs the conferences widget by streaming conferences from the conference service, filtering
 * them by the selected type, sorting them by start time (latest first), wrapping each in a
 * ConferenceViewModel and binding the result to a read-only collection. The first item added while
 * nothing is selected becomes the selection. Every selection change is pushed into the shared
 * DetailsViewModel and drives IsDetailsVisible. The "conference" permission feeds
 * IsConferenceGranted, which gates AddConferenceCommand. The subscriptions built in the
 * constructor live until Dispose releases them through _cleanUp.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Services.Conference;
using CYTEREN.Domain.Services.Conference.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Controls;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Entities;
using CYTEREN.Utils.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Widgets.Conferences;

public class ConferencesViewModel : WidgetViewModel, IContentInfo<ConferencesContentInfo>
{
    private readonly IOneHubMeService _oneHubMeService;
    private readonly IConferencesService _conferencesService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Filled only by Bind in the constructor pipeline; the public property exposes it read-only.
    /// </summary>
    private readonly ReadOnlyObservableCollection<ConferenceViewModel> _conferenceViewModels;

    private bool _disposed;
    /// <summary>
    /// Groups the three constructor subscriptions so that Dispose can release them together.
    /// </summary>
    private readonly IDisposable _cleanUp;

    [Reactive] public ConferencesContentInfo ContentInfo { get; set; }
    [Reactive] public ConferenceViewModel SelectedEntryViewModel { get; set; }
    [Reactive] public ConferenceType SelectedConferenceType { get; set; }
    [ObservableAsProperty] public bool IsDetailsVisible { get; }
    [ObservableAsProperty] public bool IsConferenceGranted { get; }

    public ReadOnlyObservableCollection<ConferenceViewModel> ConferenceViewModels => _conferenceViewModels;
    public ConferenceDetailsViewModel DetailsViewModel { get; }

    /// <summary>
    /// Explicit interface implementation; the setter casts, so assigning any other ContentInfo
    /// subtype throws InvalidCastException.
    /// </summary>
    ContentInfo IContentInfo.ContentInfo
    {
        get => ContentInfo;
        set => ContentInfo = (ConferencesContentInfo)value;
    }

    public ReactiveCommand<Unit, Unit> CommandLoadConferences { get; }
    public ReactiveCommand<Unit, Unit> AddConferenceCommand { get; }

    /// <summary>
    /// Static metadata shared by every instance; the minimal height and width (4 and 2) stay below
    /// the defaults (6 and 4).
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new()
    {
        Title = LocalizationResource.CommonConferences,
        IconName = "meeting.svg",
        ImageCategory = Various.ImageCategory.Common,
        WorkspaceFrameContentType = Services.Workspaces.Models.WorkspaceFrameContentType.Conferences,
        AttachableGroup = AttachableGroup.Conferences,
        AttachableType = UI.Controls.AttachableType.EntityList2Header,
        WorkspaceFrameContentFilterType = null,
        WorkspaceFrameContentInfoType = typeof(Models.Workspace.Info.ConferencesWorkspaceFrameContentInfo),
        DefaultHeight = 6,
        DefaultWidth = 4,
        MinimalHeight = 4,
        MinimalWidth = 2
    };

    /// <summary>
    /// Each missing dependency is resolved from Splat's Locator. A supplied scheduler replaces both
    /// the taskpool and the main-thread schedulers below.
    /// </summary>
    public ConferencesViewModel(
        IOneHubMeService oneHubMeService = null,
        IConferencesService conferencesService = null,
        IDialogService dialogService = null,
        IScheduler scheduler = null)
    {
        Tracking.TrackMetrics("WidgetType", "Conferences");
        _oneHubMeService = oneHubMeService ?? Locator.Current.GetService<IOneHubMeService>();
        _conferencesService = conferencesService ?? Locator.Current.GetService<IConferencesService>();
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

        DetailsViewModel = new ConferenceDetailsViewModel();

        // Passing true makes the current SelectedConferenceType emit at once, so Filter gets a
        // predicate immediately. Each later type change re-evaluates every conference against a
        // new predicate.
        var filterPredicateObservable = this.WhenValueChanged(x => x.SelectedConferenceType, true)
           .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
           .Select(FilterConferences);

        var filteredConferencesObservable = _conferencesService
            .Connect()
            .Filter(filterPredicateObservable)
            .AutoRefreshOnObservable(conference => conference.StartTimeChanged)
            .Sort(SortExpressionComparer<OneHubConference>.Descending(conference => conference.StartTime))
            .Transform(conference => new ConferenceViewModel(conference));

        // Marshals to the UI scheduler before Bind touches the bound collection. DisposeMany
        // disposes each ConferenceViewModel when it is removed or when the subscription ends.
        var filteredConferencesSubscribe = filteredConferencesObservable
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .OnItemAdded(conferenceViewModel =>
            {
                // Only an empty selection is filled, so later additions never replace an entry the
                // user has chosen.
                if (SelectedEntryViewModel is null)
                    SelectedEntryViewModel = conferenceViewModel;
            })
            .Bind(out _conferenceViewModels)
            .DisposeMany()
            .SubscribeWithErrorLogging(Logger, $"Error in filtered conferences observable pipeline");

        // The Do runs before ObserveOn, so DetailsViewModel receives the entry on the thread that
        // changed the property. IsDetailsVisible is true whenever an entry is selected.
        var selectedEntrySubscribe = this
            .WhenAnyValue(x => x.SelectedEntryViewModel)
            .Do(entryViewModel => DetailsViewModel.SelectedEntryViewModel = entryViewModel)
            .Select(entryViewModel => entryViewModel != null)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsDetailsVisible);

        // StartWith seeds the property with the current grant, so it has a value before any change
        // event. Only permission events named "conference" are used.
        var permissionsChangedSubscribe = _oneHubMeService.PermissionChanged
            .Where(permission => permission.Name == "conference")
            .Select(permission => permission.Granted)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .StartWith(_oneHubMeService.IsPermissionGranted("conference"))
            .ToPropertyEx(this, x => x.IsConferenceGranted);

        var canLoadConferences = this.WhenAnyValue(x => x.IsConferenceGranted);

        CommandLoadConferences = ReactiveCommand.CreateFromTask(LoadConferencesAsync);
        // The add command can execute only while IsConferenceGranted is true; the load command has
        // no such gate.
        AddConferenceCommand = ReactiveCommand.CreateFromTask(OpenAddConferenceDialogAsync, canLoadConferences);

        _cleanUp = Disposable.Create(() =>
        {
            filteredConferencesSubscribe.Dispose();
            selectedEntrySubscribe.Dispose();
            permissionsChangedSubscribe.Dispose();
        });
    }

    private async Task LoadConferencesAsync() => await _conferencesService.LoadAsync();

    private async Task OpenAddConferenceDialogAsync()
    {
        Tracking.TrackMetrics("EditManagedConference", "add");

        // Prefills the dialog with the default name, a start time five minutes from now, a
        // one-time recurrence, an empty collection and the New type.
        var addConferenceViewModel = new AddConferenceViewModel(string.Empty, LocalizationResource.ConferencesDefaultConferenceName, DateTime.Now.AddMinutes(5), OneHubRecurrence.OneTimeEvent, [], AddConferenceType.New);

        // The current user is preselected as a participant when possible; the dialog is shown
        // either way.
        var ownParticipant = await CreateOwnParticipantViewModel();
        if (ownParticipant != null)
            addConferenceViewModel.SelectedParticipantViewModels.Add(ownParticipant);

        _dialogService.ShowDialog(addConferenceViewModel, nameof(AddConferenceViewModel));
    }

    /// <summary>
    /// Returns null when the user has no id or no internal subscriber number; otherwise it builds a
    /// participant marked as moderator.
    /// </summary>
    private async Task<ConferenceParticipantViewModel> CreateOwnParticipantViewModel()
    {
        var meUser = _oneHubMeService.User;
        if (string.IsNullOrEmpty(meUser?.Id))
            return null;

        var phoneNumberConfig = await _oneHubMeService.GetPhoneNumbersConfigAsync();
        var ownNumber = phoneNumberConfig.InternalPhoneNumber?.SubscriberNumber;
        if (string.IsNullOrEmpty(ownNumber))
            return null;

        return new ConferenceParticipantViewModel(meUser, ownNumber, isModerator: true);
    }

    /// <summary>
    /// The returned closure captures the type. For example, Planned accepts Waiting and Running but
    /// rejects Ended, and any other type value rejects every conference, which empties the list.
    /// </summary>
    private Func<OneHubConference, bool> FilterConferences(ConferenceType conferenceType)
    {
        return conference =>
        {
            var conferenceState = conference.ConferenceState;
            return conferenceType switch
            {
                ConferenceType.Planned => conferenceState
                    is OneHubConferenceState.Waiting
                    or OneHubConferenceState.Running,
                ConferenceType.Terminated => conferenceState == OneHubConferenceState.Ended,
                _ => false
            };
        };
    }

    /// <summary>
    /// The _disposed flag makes repeated calls release resources once, while base.Dispose runs on
    /// every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                AddConferenceCommand?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
