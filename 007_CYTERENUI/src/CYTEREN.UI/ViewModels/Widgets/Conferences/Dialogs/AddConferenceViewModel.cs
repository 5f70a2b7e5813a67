/*
 * Dialog view model that collects a conference's name, start date, time, recurrence and
 * participants, then creates or updates the conference through the conference service when
 * submitted. Participants start from the list passed in and can be added from search results,
 * through a nested manual-entry dialog, or removed when a participant raises RemoveRequested.
 * Search results stream from the search service, are turned into view models, filtered and bound
 * to SearchResults on the scheduler. GetSuggestionsAsync starts a search under a fresh id and
 * waits for the service to report that id finished, abandoning any earlier wait. Subscriptions,
 * the pending search token and the commands are released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using CYTEREN.Domain.Services.Conference;
using CYTEREN.Domain.Services.Conference.Models;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.Services.User;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Controls;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Entities;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils.Extensions;
using NLogConfigurator = SolvaRia.Utils.Utils.NLogConfigurator;

namespace CYTEREN.UI.ViewModels.Widgets.Conferences.Dialogs
{    
    public class AddConferenceViewModel : ValidateDialogViewModel, ISuggestionProvider
    {
        /// <summary>
        /// TimeSpan custom format with two-digit hours and an escaped colon; AddTimeToDate also
        /// accepts "h\\:mm", so both "09:30" and "9:30" parse.
        /// </summary>
        private const string TimeFormat = "hh\\:mm";
        private readonly ISearchService _searchService;
        private readonly IOneHubUserService _oneHubUserService;
        private readonly IOneHubConferenceService _oneHubConferenceService;
        private readonly IDialogService _dialogService;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        /// <summary>
        /// Replaced on every GetSuggestionsAsync call; cancelling it ends the wait on the previous
        /// search's completion signal.
        /// </summary>
        private CancellationTokenSource _searchRequestCancellation;
        private bool _disposed;
        private readonly string _conferenceId;
        private readonly AddConferenceType _addConferenceType;
        /// <summary>
        /// Assigned by Bind in the constructor and kept in step with the search pipeline's change
        /// set.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ConferenceEntityStatusFieldViewModel> _searchResults;

        public override DialogType DialogType => DialogType.OverlappedClose;

        /// <summary>
        /// Built anew on each read; the title depends on whether the dialog edits or creates a
        /// conference.
        /// </summary>
        public override DialogProperties? DialogProperties => new DialogProperties
        {
            Title = _addConferenceType == AddConferenceType.Edit
                ? LocalizationResource.ConferenceWindowTitleEditConference
                : LocalizationResource.ConferenceWindowTitleNewConference,
            Width = 660,
            Height = 700
        };

        public ReadOnlyObservableCollection<ConferenceEntityStatusFieldViewModel> SearchResults => _searchResults;

        [Reactive] public string? ConferenceName { get; set; }
        [Reactive] public DateTime SelectedDate { get; set; }
        /// <summary>
        /// Held as text in 24-hour form and only parsed to a TimeSpan at submit time by
        /// AddTimeToDate.
        /// </summary>
        [Reactive] public string SelectedTime { get; set; }
        [Reactive] public OneHubRecurrence SelectedOccurence { get; set; }
        [Reactive] public string? SearchTerm { get; set; }
        [Reactive] public ObservableCollection<ConferenceParticipantViewModel> SelectedParticipantViewModels { get; set; }
        

        /// <inheritdoc />
        public override ReactiveCommand<Unit, Unit> SubmitAsyncCommand { get; }
        public ReactiveCommand<EntityStatusFieldViewModel, Unit> CommandAddParticipant { get; }
        public ReactiveCommand<Unit, Unit> CommandAddManuallyConferenceParticipant { get; }

        /// <summary>
        /// Null services are resolved through EnsureService, and a null scheduler falls back to
        /// RxApp.MainThreadScheduler for both pipelines below.
        /// </summary>
        public AddConferenceViewModel(string conferenceId,
                                      string conferenceName,
                                      DateTime startTime,
                                      OneHubRecurrence recurrence,
                                      List<OneHubConferenceParticipant> conferenceParticipants,
                                      AddConferenceType addConferenceType,
                                      ISearchService? searchService = null,
                                      IOneHubUserService? oneHubUserService = null,
                                      IOneHubConferenceService? oneHubConferenceService = null,
                                      IDialogService? dialogService = null,
                                      IScheduler? scheduler = null) : base(null)
        {
            _searchService = searchService.EnsureService();
            _oneHubUserService = oneHubUserService.EnsureService();
            _oneHubConferenceService = oneHubConferenceService.EnsureService();
            _dialogService = dialogService.EnsureService();
            _conferenceId = conferenceId;
            _addConferenceType = addConferenceType;

            ConferenceName = conferenceName;
            SelectedDate = startTime.Date;
            // Formats 24-hour time, e.g. 14:05 becomes "14:05", which AddTimeToDate parses back to
            // 14 h 5 min on SelectedDate.
            SelectedTime = startTime.ToString("HH:mm", CultureInfo.InvariantCulture);
            SelectedOccurence = recurrence;
            // The second constructor argument is true only for participants with a non-empty
            // UserId.
            SelectedParticipantViewModels = new ObservableCollection<ConferenceParticipantViewModel>(conferenceParticipants.Select(p => new ConferenceParticipantViewModel(p, !string.IsNullOrEmpty(p.UserId))));

            // MergeMany subscribes to RemoveRequested of every participant in the collection,
            // including ones added later, and removes that participant on the scheduler.
            SelectedParticipantViewModels
               .ToObservableChangeSet()
               .MergeMany(vm => vm.RemoveRequested.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                                  .Do(_ => SelectedParticipantViewModels.Remove(vm)))
               .Subscribe()
               .DisposeWith(CleanUp);
            
            // Each result prefers UserDetails and falls back to ResolvedContact; entries with
            // neither a phone number nor an email are dropped, and DisposeMany disposes view
            // models when they leave the set.
            _searchService.SearchResults()
                .Transform(searchResult =>
                               searchResult.UserDetails != null
                                   ? new ConferenceEntityStatusFieldViewModel(searchResult.UserDetails)
                                   : new ConferenceEntityStatusFieldViewModel(searchResult.ResolvedContact))
                .Filter(vm =>  vm.PhoneNumbers.Any() || vm.EmailAddresses.Any())
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _searchResults)
                .DisposeMany()
                .SubscribeWithErrorLogging(Logger, "Error in search results observable pipeline")
                .DisposeWith(_cleanUp);

            // register all validation rules
            ConferenceValidationRules.Register(this).DisposeWith(_cleanUp);

            // Submit can only execute while the validation context reports all rules valid.
            SubmitAsyncCommand = ReactiveCommand.CreateFromTask(SubmitAsync, ValidationContext.Valid);
            CommandAddParticipant = ReactiveCommand.CreateFromTask<EntityStatusFieldViewModel>(AddParticipantAsync);
            CommandAddManuallyConferenceParticipant = ReactiveCommand.Create(OpenAddParticipantManuallyDialog);

        }

        /// <summary>
        /// Accepts an empty term or one of two or more characters: "" and "ab" pass, "a" fails; a
        /// null term would throw on Length.
        /// </summary>
        public bool IsSearchTermValid(string searchTerm)
        {
            var searchTermLength = searchTerm.Length;
            return searchTermLength is >= 2 or 0;
        }

        public async Task GetSuggestionsAsync(string searchTerm)
        {
            // Cancels the wait on any earlier search so only the latest call stays pending.
            _searchRequestCancellation?.Cancel();
            _searchRequestCancellation?.Dispose();
            _searchRequestCancellation = new CancellationTokenSource();

            var searchId = Guid.NewGuid().ToString();
            // ToTask subscribes at once, so the completion listener exists before Search runs and
            // a completion raised immediately is not missed.
            var taskSearchFinished = _searchService.SearchFinished
                                                   .Where(x => x.Equals(searchId))
                                                   .FirstAsync()
                                                   .ToTask(_searchRequestCancellation.Token);

            _searchService.Search(searchTerm, searchId, false, true);

            try
            {
                // Completes when the service emits this call's search id; the results themselves
                // arrive through SearchResults, not through this task.
                await taskSearchFinished;
            }
            catch (OperationCanceledException ocex)
            {
                // Reached when a newer search or Dispose cancels the token; it is logged as a
                // warning and not rethrown.
                _logger.Warn(ocex, "Search request cancelled");
            }
        }

        /// <summary>
        /// Does nothing; a pending wait is only cancelled by a newer search or by Dispose.
        /// </summary>
        public void CancelSearch() { }

        public void ClearSuggestions()
        {
            SearchTerm = string.Empty;
            // Runs a search with an empty term and empty id; nothing waits on that id.
            _searchService.Search(string.Empty, string.Empty, false, true);
        }

        /// <summary>
        /// Yields false when creating or updating threw, true otherwise.
        /// </summary>
        protected override async Task<bool> SubmitAsyncEx() => await TryCreateOrUpdateConference();

        private async Task AddParticipantAsync(EntityStatusFieldViewModel entityStatusFieldViewModel)
        {
            // Any other EntityStatusFieldViewModel subtype is ignored.
            if (entityStatusFieldViewModel is not ConferenceEntityStatusFieldViewModel conferenceEntityStatusFieldViewModel)
            {
                return;
            }

            var entityStatusViewModel = conferenceEntityStatusFieldViewModel.EntityStatusViewModel;
            // A non-empty presence id marks a known user; without it the entry is added as an
            // external contact.
            var id = entityStatusViewModel?.PresenceStateProxy?.Id;
            var number = entityStatusViewModel?.PrimaryPhoneNumber;

            // user case
            if (!string.IsNullOrEmpty(id))
            {
                // The participant is added only if the service returns a user with a non-empty Id;
                // otherwise nothing is added and no message is shown.
                var user = await _oneHubUserService.GetUserAsync(id);
                if (!string.IsNullOrEmpty(user?.Id))
                {
                    SelectedParticipantViewModels.Add(new ConferenceParticipantViewModel(user,
                                                                                         number,
                                                                                         false));
                }
            }
            // external case
            else
            {
                // External participants take the search entry's name, primary phone number and
                // email.
                var name = conferenceEntityStatusFieldViewModel.Name;
                var email = entityStatusViewModel?.Email;

                SelectedParticipantViewModels.Add(new ConferenceParticipantViewModel(name,
                                                                                     number,
                                                                                     email));
            }
        }

        private void OpenAddParticipantManuallyDialog()
        {
            // A fresh view model is created per opening; its fields are read in the callback only
            // when the dialog result is true.
            var viewModel = new AddParticipantManuallyViewModel();
            _dialogService.ShowDialog(viewModel,
                                       nameof(AddParticipantManuallyViewModel),
                                       result =>
                                       {
                                           if (result == true)
                                           {
                                               SelectedParticipantViewModels.Add(new ConferenceParticipantViewModel(viewModel.Name, viewModel.PhoneNumber, viewModel.Email));
                                           }
                                       },
                                      hideMainWindow: true);
        }

        /// <summary>
        /// Any exception from mapping, time parsing or the service call is logged, reported in a
        /// message box and turned into false.
        /// </summary>
        private async Task<bool> TryCreateOrUpdateConference()
        {
            try
            {
                var participants = ConvertEntitiesToParticipants();

                var dateTime = AddTimeToDate();
                // An AddConferenceType other than New or Edit calls neither method and still
                // returns true.
                switch (_addConferenceType)
                {
                    case AddConferenceType.New:
                        await _oneHubConferenceService.CreateConferenceAsync(ConferenceName,
                                                                             dateTime,
                                                                             SelectedOccurence,
                                                                             participants);
                        break;
                    case AddConferenceType.Edit:
                        await _oneHubConferenceService.UpdateConferenceAsync(_conferenceId,
                                                                             ConferenceName,
                                                                             dateTime,
                                                                             SelectedOccurence,
                                                                             participants);
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
                _dialogService.ShowMessage(
                    LocalizationResource.CommonError,
                    LocalizationResource.ConferencesAddConferenceError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the parsed time to the date: SelectedDate at midnight with SelectedTime "9:05"
        /// yields 09:05 that day; text in neither format throws FormatException, which
        /// TryCreateOrUpdateConference catches.
        /// </summary>
        private DateTime AddTimeToDate() =>
            SelectedDate.Add(TimeSpan.ParseExact(SelectedTime,
                                                 new[] { TimeFormat, "h\\:mm" },
                                                 CultureInfo.InvariantCulture));

        /// <summary>
        /// Maps each participant view model one to one into the service's participant model, in
        /// collection order.
        /// </summary>
        private List<OneHubConferenceParticipant> ConvertEntitiesToParticipants() => SelectedParticipantViewModels.Select(participant => new OneHubConferenceParticipant(participant.ParticipantId,
                                                                                                                                 participant.UserId,
                                                                                                                                 participant.Name,
                                                                                                                                 participant.Number,
                                                                                                                                 participant.IsModerator,
                                                                                                                                 participant.CallOnStart,
                                                                                                                                 participant.Email!)).ToList();

        /// <summary>
        /// Guarded by _disposed so resources are released once: the pending search wait is
        /// cancelled, then subscriptions and commands disposed; the base Dispose runs on every
        /// call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _searchRequestCancellation?.Cancel();
                    _searchRequestCancellation?.Dispose();
                    _cleanUp?.Dispose();
                    CommandAddParticipant?.Dispose();
                    SubmitAsyncCommand?.Dispose();
                    CommandAddManuallyConferenceParticipant?.Dispose();
                }

                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
