/*
 * Keeps a UI-bound list of redial entries from the call list service. Each entry that has a remote
 * user but no chat id first gets its chat id looked up. It is then wrapped in a journal proxy and
 * a RedialViewModel. Changes are moved to the main thread and bound into Redials, with a reset
 * threshold of 25 changes. DisposeMany disposes view models as they leave the list, and errors in
 * the pipeline are logged.
 */
using DynamicData;
using NLog;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SolvaRia.Utils.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels
{
    public class QuickSearchRedialsViewModel : DisposableReactiveObject
    {
        private readonly IOneHubChatService _oneHubChatService;
        private bool _disposed;
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

        private readonly IDisposable _redialsSubscribe;
        private readonly ReadOnlyObservableCollection<RedialViewModel> _redials;
        public ReadOnlyObservableCollection<RedialViewModel> Redials => _redials;

        public QuickSearchRedialsViewModel(IOneHubChatService oneHubChatService = null, ICallListService callListService = null, IScheduler scheduler = null)
        {
            _oneHubChatService = oneHubChatService ?? Locator.Current.GetService<IOneHubChatService>();
            callListService ??= Locator.Current.GetService<ICallListService>();

            // If no call list service can be resolved, no pipeline is built, and both
            // _redialsSubscribe and Redials stay null.
            _redialsSubscribe = callListService?.ConnectRedials()
                .TransformAsync(SetChatIdAsync)
                .Transform(uciCallListEntry => new JournalEntryProxy(uciCallListEntry))
                .Transform(callListEntryProxy => new RedialViewModel(callListEntryProxy))
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _redials, 25)
                .DisposeMany()
                .SubscribeWithErrorLogging(_logger, "Error in redials observable pipeline");
        }

        /// <summary>
        /// Returns the entry unchanged when it already has a chat id or when the remote user id is
        /// empty. Otherwise it writes the looked-up chat id into that same instance and returns it.
        /// </summary>
        private async Task<OneHubJournalEntry> SetChatIdAsync(OneHubJournalEntry journalEntry)
        {
            if (!string.IsNullOrEmpty(journalEntry.ChatId) || string.IsNullOrEmpty(journalEntry.RemoteParticipant.UserId))
            {
                return journalEntry;
            }

            var chatId = await _oneHubChatService.GetChatIdAsync(journalEntry.RemoteParticipant.UserId);
            journalEntry.ChatId = chatId;
            return journalEntry;
        }

        /// <summary>
        /// Ends the redials pipeline once, guarded by _disposed. DisposeMany then disposes the
        /// bound view models as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _redialsSubscribe?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
