/*
 * Group tab that lets the user tick participants and create a temporary multi-user chat that
 * invites them. Each participant is wrapped in a selectable row first. The rows are then filtered
 * by the lowercased term, refreshed when IsSelected changes, sorted with selected rows first and
 * then by name, and bound to ChatSessionEntities. After every change set, the pipeline pushes into
 * a replay subject whether two or more rows are selected, and that subject controls the create
 * command. The command collects the ids of the selected rows and passes them to the owning dialog
 * with an empty subject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Localization;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls
{
    public class AddTemporaryMultiUserChatSessionTabViewModel : AddChatSessionTabViewModel
    {
        private bool _disposed;
        private readonly IDisposable _chatSessionEntitiesSubscribe;
        /// <summary>
        /// Back reference to the dialog that creates the chat and then closes.
        /// </summary>
        private readonly AddChatSessionViewModel _addChatSession;
        private ReadOnlyObservableCollection<AddTemporaryMultiUserChatSessionEntityFieldViewModel> _chatSessionEntities;
        
        public override string Title => LocalizationResource.CommonGroup;
        public ReadOnlyObservableCollection<AddTemporaryMultiUserChatSessionEntityFieldViewModel> ChatSessionEntities => _chatSessionEntities;
        
        [Reactive]
        public string ChatParticipantFilterTerm { get; set; }
        
        public ReactiveCommand<Unit, Unit> CommandCreateTemporaryMultiUserChat { get; }
        
        public AddTemporaryMultiUserChatSessionTabViewModel(AddChatSessionViewModel addChatSession,
            List<ChatParticipant> chatParticipants, IScheduler? scheduler = null)
        {
            _addChatSession = addChatSession;
            
            // The filter works like the contact tab's: the term is lowercased, observed on the
            // scheduler, and turned into a predicate, starting with the current value.
            var filter = this
                .WhenValueChanged(x => x.ChatParticipantFilterTerm)
                .Select(searchTerm => searchTerm?.ToLower())
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Select(FilterChatParticipant);
            
            // A ReplaySubject is used because the pipeline below pushes values while it
            // subscribes, before the command is created and subscribes. A plain subject would lose
            // those first values.
            var canCreateTemporaryMultiUserChat = new ReplaySubject<bool>();
            
            // Transform runs before Filter, so each participant gets exactly one row, and a ticked
            // row keeps its selection while hidden and shown again. AutoRefresh comes after
            // Filter, so toggling IsSelected re-sorts the rows. In the Do step, the count reads
            // the bound collection, which is null on the first change set: null >= 2 is false.
            // With two selected rows the value becomes true.
            _chatSessionEntitiesSubscribe = chatParticipants?
                .AsObservableChangeSet()
                .Transform(x => new AddTemporaryMultiUserChatSessionEntityFieldViewModel(x))
                .Filter(filter)
                .AutoRefresh(x => x.IsSelected)
                .Sort(SortExpressionComparer<AddTemporaryMultiUserChatSessionEntityFieldViewModel>
                    .Descending(x => x.IsSelected)
                    .ThenByAscending(x => x.DisplayName))
                .Do(_ => canCreateTemporaryMultiUserChat.OnNext(_chatSessionEntities?.Count(x => x.IsSelected) >= 2))
                .Bind(out _chatSessionEntities)
                .Subscribe();
            
            // The command can run only while the subject's latest value is true, which means two
            // or more selected rows.
            CommandCreateTemporaryMultiUserChat = ReactiveCommand.CreateFromTask(
                CreateTemporaryMultiUserChatAsync, canCreateTemporaryMultiUserChat.AsObservable());
        }
        
        /// <summary>
        /// Selected rows stay visible even when their name does not match. For example, with the
        /// term "bo", a selected "Ann" still shows.
        /// </summary>
        private Func<AddTemporaryMultiUserChatSessionEntityFieldViewModel, bool> FilterChatParticipant(string filterTerm)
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

                if (chatParticipant.IsSelected)
                {
                    return true;
                }

                return false;
            };
        }

        private async Task CreateTemporaryMultiUserChatAsync()
        {
            // Reads the bound collection, so only rows that passed the filter are counted.
            // Selected rows always pass the filter.
            var selectedEntities = ChatSessionEntities.Where(x => x.IsSelected).ToList();
            
            // Does nothing when no row is selected.
            if (!selectedEntities.Any())
            {
                return;
            }
                    
            var jabberIds = selectedEntities.Select(chatSessionEntity => chatSessionEntity.GetJabberId()).ToList();
            // An empty subject is passed. The dialog later updates the subject from the invited
            // ids.
            await _addChatSession.OpenTemporaryMultiUserChatAsync(string.Empty, jabberIds);
        }
        
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _chatSessionEntitiesSubscribe?.Dispose();
                    CommandCreateTemporaryMultiUserChat?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
