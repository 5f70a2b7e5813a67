/*
 * An entity status field for quick search results. It gives user, group or contact entries a
 * context menu for calling, chatting or sending email. All three constructors pass their entity to
 * the base class and then call Initialize. Initialize sets the menu factory and subscribes to the
 * three matching commands. Whenever one of those commands produces a result, the quick search
 * suggestions are cleared. Dispose ends those subscriptions.
 */
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.Various;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;

namespace CYTEREN.UI.ViewModels
{
    public class QuickSearchEntityStatusFieldViewModel : EntityStatusFieldViewModel
    {
        private bool _disposed;

        /// <summary>
        /// Only this user-details overload passes a scheduler to the base class.
        /// </summary>
        public QuickSearchEntityStatusFieldViewModel(QuickSearchViewModel quickSearch, Domain.Services.Common.UserDetails userDetails, IPhoneService phoneService = null, IScheduler scheduler = null) : base(userDetails, phoneService, scheduler)
        {
            Initialize(quickSearch);
        }

        public QuickSearchEntityStatusFieldViewModel(QuickSearchViewModel quickSearch, Domain.Services.Common.GroupDetails groupDetails, IPhoneService phoneService = null) : base(groupDetails, phoneService)
        {
            Initialize(quickSearch);
        }

        public QuickSearchEntityStatusFieldViewModel(QuickSearchViewModel quickSearch, Domain.Services.Common.ResolvedContact resolvedContact, IPhoneService phoneService = null) : base(resolvedContact, phoneService)
        {
            Initialize(quickSearch);
        }

        /// <summary>
        /// Subscription handles created in Initialize and disposed in Dispose.
        /// </summary>
        private System.IDisposable _placeCallClearSuggestionsSubscribe;
        private System.IDisposable _showRelatedChatClearSuggestionsSubscribe;
        private System.IDisposable _sendEmailClearSuggestionsSubscribe;

        private void Initialize(QuickSearchViewModel quickSearch)
        {
            // An async factory: the entries are built each time the delegate runs, and it awaits
            // the place-call sub-entries before returning the list.
            ContextMenuEntries = async () =>
                new List<ContextMenuEntry>
                {
                    new(LocalizationResource.CommonPlaceCall,
                        ImageManager.GetImageUri("telephone.svg"),
                        EntityStatusViewModel.PlaceCallWithPhoneCommand,
                        null,
                        await EntityStatusViewModel.CreatePlaceCallContextMenuEntriesAsync()),
                    new(LocalizationResource.CommonSendChatMessage,
                        ImageManager.GetImageUri("chat.svg", ImageCategory.Chat),
                        EntityStatusViewModel.ShowRelatedChatCommand),
                    new(LocalizationResource.CommonSendEmail,
                        ImageManager.GetImageUri("mail.svg"),
                        EntityStatusViewModel.SendEmailCommand,
                        subEntries: EntityStatusViewModel.CreateSendEmailContextMenuEntries())
                };

            // Subscribing to a ReactiveCommand observes its results, so the suggestions clear
            // after each execution emits a result. An execution that throws emits no result, so
            // the suggestions stay.
            _placeCallClearSuggestionsSubscribe = EntityStatusViewModel.PlaceCallWithPhoneCommand.Subscribe(_ => quickSearch.ClearSuggestions());
            _showRelatedChatClearSuggestionsSubscribe = EntityStatusViewModel.ShowRelatedChatCommand.Subscribe(_ => quickSearch.ClearSuggestions());
            _sendEmailClearSuggestionsSubscribe = EntityStatusViewModel.SendEmailCommand.Subscribe(_ => quickSearch.ClearSuggestions());
        }

        /// <summary>
        /// Disposes the three subscriptions once, guarded by _disposed, and then lets the base
        /// class clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _placeCallClearSuggestionsSubscribe?.Dispose();
                    _showRelatedChatClearSuggestionsSubscribe?.Dispose();
                    _sendEmailClearSuggestionsSubscribe?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
