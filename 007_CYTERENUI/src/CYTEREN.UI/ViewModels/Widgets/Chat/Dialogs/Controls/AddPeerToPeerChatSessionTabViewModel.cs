/*
 * Contact tab that turns the participant list into a live, filtered collection of rows. Each
 * change to the filter term is lowercased, moved to the scheduler and turned into a new predicate.
 * DynamicData applies that predicate to the participant change set, wraps each participant that
 * passes in a row view model, and binds the rows into ChatSessionEntities. Disposing the tab ends
 * the pipeline.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Localization;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls
{
    public class AddPeerToPeerChatSessionTabViewModel : AddChatSessionTabViewModel
    {
        private bool _disposed;
        private readonly IDisposable _chatSessionEntitiesSubscribe;
        /// <summary>
        /// Filled by Bind through its out parameter. It stays null when chatParticipants is null,
        /// because then the pipeline is never built.
        /// </summary>
        private ReadOnlyObservableCollection<AddPeerToPeerChatSessionEntityFieldViewModel> _chatSessionEntities;

        public override string Title => LocalizationResource.CommonContact;
        public ReadOnlyObservableCollection<AddPeerToPeerChatSessionEntityFieldViewModel> ChatSessionEntities => _chatSessionEntities;

        [Reactive]
        public string UserFilterTerm { get; set; }

        public AddPeerToPeerChatSessionTabViewModel(AddChatSessionViewModel addChatSession, List<ChatParticipant>? chatParticipants, IScheduler? scheduler = null)
        {
            // WhenValueChanged also emits the current value on subscription, so a predicate exists
            // before the user types anything.
            var filter = this
                .WhenValueChanged(x => x.UserFilterTerm)
                .Select(searchTerm => searchTerm?.ToLower())
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Select(FilterChatParticipant);
            
            // Filtering runs before Transform, so rows are built only for participants that pass.
            // Filter re-runs against the list each time the predicate observable emits.
            _chatSessionEntitiesSubscribe = chatParticipants?
                .AsObservableChangeSet()
                .Filter(filter)
                .Transform(x => new AddPeerToPeerChatSessionEntityFieldViewModel(addChatSession, x))
                .Bind(out _chatSessionEntities)
                .Subscribe();
        }
        
        /// <summary>
        /// The display name is lowercased to match the lowercased term. For example, the term "ann"
        /// matches "Joanna". A null or empty term matches everyone.
        /// </summary>
        private Func<ChatParticipant, bool> FilterChatParticipant(string filterTerm)
        {
            return chatParticipant =>
            {
                if(string.IsNullOrEmpty(filterTerm))
                {
                    return true;
                }
                
                if (chatParticipant.DisplayName.ToLower().Contains(filterTerm))
                {
                    return true;
                }

                return false;
            };
        }
        
        protected override void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                if (disposing)
                {
                    _chatSessionEntitiesSubscribe?.Dispose();
                }

                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
