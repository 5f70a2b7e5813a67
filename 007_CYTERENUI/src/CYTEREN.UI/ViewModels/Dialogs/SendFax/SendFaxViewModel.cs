/*
 * Dialog view model that sends one queued fax. It also offers fax-capable contacts as suggestions
 * while the user edits the number. The constructor merges address book, Outlook and user search
 * results into SearchResults and watches the fax service for the fax being sent. That fax becomes
 * SentFax, and SentFax drives FaxState and a one-second Duration timer. GetSuggestionsAsync starts
 * a search and waits for the matching finished signal, and SendAsync cleans the number and sends
 * the file. CleanUpDialog uses ShowSendScreen, which only SendAsync sets, to decide whether the
 * queued fax is deleted before the dialog is removed.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Models.Uci;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Dialogs.SendFax.Controls;
using CYTEREN.UI.Services.Dialogs;
using Utils = SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Dialogs.SendFax
{
    public class SendFaxViewModel : DialogViewModel, ISuggestionProvider
    {
        #region IFaxQueueService

        private readonly IFaxQueueService _faxQueueService;

        #endregion IFaxQueueService

        #region IUciFaxService

        private readonly IUciFaxService _uciFaxService;

        #endregion IUciFaxService

        #region ISearchService

        private readonly ISearchService _searchService;

        #endregion ISearchService

        #region IPhoneNumberConverterService

        private readonly IPhoneNumberConverterService _phoneNumberConverterService;

        #endregion IPhoneNumberConverterService

        #region IDialogService

        private readonly IDialogService _dialogService;

        #endregion IDialogService

        #region Disposing

        /// <summary>
        /// Makes the teardown in Dispose run at most once.
        /// </summary>
        private bool _disposed;

        #endregion Disposing

        #region Subscriptions

        /// <summary>
        /// Not readonly because it is replaced each time a different SentFax arrives.
        /// </summary>
        private IDisposable _durationSubscribe;
        private readonly IDisposable _searchResultsSubscribe;
        private readonly IDisposable _sentFaxSubscribe;
        private readonly IDisposable _faxProxySubscribe;
        private readonly IDisposable _faxStateSubscribe;

        #endregion Subscriptions

        #region Search

        /// <summary>
        /// One pending wait per GetSuggestionsAsync call still running, removed in its finally
        /// block and disposed in Dispose.
        /// </summary>
        private readonly List<IDisposable> _searchFinishedTasks;
        /// <summary>
        /// Swapped under _lockToken on each search, and cancelled on the next search and in
        /// Dispose.
        /// </summary>
        private CancellationTokenSource _searchRequestCancellation;

        #endregion Search

        #region Concurrency

        private readonly object _lockToken;

        #endregion Concurrency

        #region SendFaxViewModel

        private readonly ReadOnlyObservableCollection<SendFaxEntityStatusFieldViewModel> _searchResults;
        /// <summary>
        /// SendAsync writes FaxNumber and UciFaxId into this object, and CleanUpDialog deletes it
        /// from the queue by Id.
        /// </summary>
        private readonly QueuedFax _queuedFax;

        #endregion SendFaxViewModel

        #region Reactive properties

        [Reactive] public TimeSpan Duration { get; set; }

        [Reactive] public string SearchTerm { get; set; }

        /// <summary>
        /// Stays false until SendAsync runs. CleanUpDialog reads it to tell a sent fax from an
        /// abandoned one.
        /// </summary>
        [Reactive] public bool ShowSendScreen { get; set; }

        [ObservableAsProperty] public UciFaxState FaxState { get; }

        [ObservableAsProperty] public FaxProxy SentFax { get; }

        #endregion Reactive properties

        #region Getter

        public ReadOnlyObservableCollection<SendFaxEntityStatusFieldViewModel> SearchResults => _searchResults;

        #endregion Getter

        #region Commands

        public ReactiveCommand<Unit, Unit> SendCommand { get; }

        public ReactiveCommand<Unit, Unit> CleanUpCommand { get; }

        #endregion Commands

        #region Logging

        private readonly Logger _logger = Utils.NLogConfigurator.GetLogger4CurrentClass();

        #endregion Logging

        #region Constructor

        public SendFaxViewModel(QueuedFax queuedFax,
            IFaxQueueService faxQueueService = null,
            IUciFaxService uciFaxService = null,
            ISearchService searchService = null,
            IPhoneNumberConverterService phoneNumberConverterService = null,
            IDialogService dialogService = null,
            IScheduler scheduler = null)
        {
            // Each service falls back to the Splat locator when no instance is passed.
            _faxQueueService = faxQueueService ?? Locator.Current.GetService<IFaxQueueService>();
            _uciFaxService = uciFaxService ?? Locator.Current.GetService<IUciFaxService>();
            _searchService = searchService ?? Locator.Current.GetService<ISearchService>();
            _phoneNumberConverterService = phoneNumberConverterService ?? Locator.Current.GetService<IPhoneNumberConverterService>();
            _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

            _queuedFax = queuedFax;
            // Starting from the queued number lets SendCommand be enabled at once, and lets
            // SendAsync skip re-cleaning when the user leaves the number unchanged.
            SearchTerm = queuedFax.FaxNumber;

            _searchFinishedTasks = new List<IDisposable>();

            _lockToken = new object();

            // Address book and Outlook contacts and UCI users are wrapped as status field view
            // models and merged into one change set. Only entries with at least one fax number are
            // kept. They are bound on the main thread, with 25 as the bind call's reset threshold.
            // DisposeMany disposes a view model when it leaves the set.
            _searchResultsSubscribe = _searchService
                ?.ConnectAddressBookResults()
                .Merge(_searchService.ConnectOutlookResults())
                .Transform(resolvedContact => new SendFaxEntityStatusFieldViewModel(resolvedContact))
                .Merge(_searchService.ConnectUserResults()
                    .Transform(uciUser => new SendFaxEntityStatusFieldViewModel(uciUser))
                    .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                    .DisposeMany())
                .Filter(x => x.FaxNumbers.Any())
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _searchResults, 25)
                .DisposeMany()
                .Subscribe();

            // Nulls and repeats of the current SentFax Id are dropped, so a new FaxProxy is
            // created only when a different fax is reported.
            _sentFaxSubscribe = _uciFaxService
                ?.SendingFaxChanged
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .WhereNotNull()
                .Where(uciFax => !uciFax.Id.Equals(SentFax?.Id))
                .Select(uciFax => new FaxProxy(uciFax))
                .ToPropertyEx(this, x => x.SentFax);

            // Each new proxy replaces the running timer, so only one ticks. For example, a
            // Timestamp of 10:00:00 and a tick at 10:00:05 set Duration to 5 seconds.
            _faxProxySubscribe = this
                .WhenAnyValue(x => x.SentFax)
                .WhereNotNull()
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .Subscribe(faxProxy =>
                {
                    _durationSubscribe?.Dispose();
                    _durationSubscribe = Observable
                        .Interval(TimeSpan.FromSeconds(1))
                        .Select(_ => DateTime.Now - faxProxy.Timestamp)
                        .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                        .Subscribe(duration => Duration = duration);
                });

            // Follows the State of whichever proxy SentFax currently holds.
            _faxStateSubscribe = this
                .WhenAnyValue(x => x.SentFax.State)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.FaxState);

            // Sending is allowed only while the current SearchTerm cleans to a non-empty dial
            // string. Without a converter service this stays false.
            var isSendingPossible = this
                .WhenAnyValue(x => x.SearchTerm,
                    searchTerm => !string.IsNullOrEmpty(_phoneNumberConverterService?.CleanAndFixDialString(searchTerm, PhoneNumberSource.PictureInPictureClient)));

            SendCommand = ReactiveCommand.CreateFromTask(SendAsync, isSendingPossible);
            CleanUpCommand = ReactiveCommand.Create(CleanUpDialog);
        }

        #endregion Constructor

        #region Commands Related

        /// <summary>
        /// A user-edited or missing number is replaced by the cleaned SearchTerm, and an unchanged
        /// number is sent as it was queued. The id returned by the fax service is stored on the
        /// queued fax.
        /// </summary>
        public async Task SendAsync()
        {   
            //Show send screen
            ShowSendScreen = true;

            //Check if no number has been passed or the number has been changed and fix it
            if (string.IsNullOrEmpty(_queuedFax.FaxNumber) || !_queuedFax.FaxNumber.Equals(SearchTerm))
            {
                _queuedFax.FaxNumber = _phoneNumberConverterService.CleanAndFixDialString(SearchTerm, PhoneNumberSource.PictureInPictureClient);
            }

            //Send fax and store UciFaxId
            _queuedFax.UciFaxId = await _uciFaxService.SendFaxAsync(_queuedFax.FaxNumber, _queuedFax.FilePath);
        }

        /// <summary>
        /// For example, closing the dialog without sending removes the fax from the queue. Closing
        /// it after Send keeps the fax queued.
        /// </summary>
        public void CleanUpDialog()
        {
            //ShowSendScreen false means we didn't click send and should delete the fax from the queue
            if (!ShowSendScreen)
                _faxQueueService.DeleteQueuedFax(_queuedFax.Id);

            _dialogService.Remove<SendFaxViewModel>();
        }

        #endregion Commands Related

        #region ISuggestionProvider Members

        /// <summary>
        /// Empty text is accepted. Other text needs at least two characters and at least one ASCII
        /// letter, so "ab" and "ab1" pass while "a" and "0123" fail.
        /// </summary>
        public bool IsSearchTermValid(string searchTerm)
        {
            return searchTerm.Length == 0 || searchTerm.Length >= 2 && Regex.Match(searchTerm, "[a-zA-Z]+").Success;
        }

        /// <summary>
        /// Each call tags its search with a fresh GUID and completes when SearchFinished reports
        /// that same id. Results themselves arrive through the constructor's subscription, not
        /// through this method.
        /// </summary>
        public async Task GetSuggestionsAsync(string searchTerm)
        {
            lock (_lockToken)
            {
                _searchRequestCancellation?.Cancel();
                _searchRequestCancellation = new CancellationTokenSource();
            }

            var searchId = Guid.NewGuid().ToString();
            // ToTask subscribes here, before Search is called, so a finished signal raised during
            // Search is not missed.
            var searchFinishedTask = _searchService.SearchFinished
                .Where(x => x.Equals(searchId))
                .FirstAsync()
                .ToTask();
            _searchFinishedTasks.Add(searchFinishedTask);

            _searchService.Search(searchTerm, searchId, true);

            try
            {
                await searchFinishedTask;
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is only logged, so callers see a normal completion.
                _logger.Warn(ex.Message);
            }
            finally
            {
                _searchFinishedTasks.Remove(searchFinishedTask);
            }
        }

        /// <summary>
        /// Issues an empty search with an empty id and does not wait for it to finish.
        /// </summary>
        public void ClearSuggestions()
        {
            SearchTerm = string.Empty;
            _searchService.Search(string.Empty, string.Empty, true);
        }

        #endregion ISuggestionProvider Members

        #region Disposing

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _searchRequestCancellation?.Cancel();
                    _searchRequestCancellation?.Dispose();
                    _durationSubscribe?.Dispose();
                    _searchResultsSubscribe?.Dispose();
                    _sentFaxSubscribe?.Dispose();
                    _faxProxySubscribe?.Dispose();
                    _faxStateSubscribe?.Dispose();
                    // A tracked item is disposed only when it is a completed Task or not a Task at
                    // all, because disposing an unfinished Task throws.
                    _searchFinishedTasks?.ForEach(task => { if ((task as Task)?.IsCompleted != false) task.Dispose(); });

                    // Dispose of commands
                    SendCommand?.Dispose();
                    CleanUpCommand?.Dispose();

                    // Dispose of search service
                    (_searchService as IDisposable)?.Dispose();
                }

                _disposed = true;
            }

            // The base class is disposed on every call, even after this class has finished its own
            // teardown.
            base.Dispose(disposing);
        }

        #endregion Disposing
    }
}
