/*
 * Builds a status field for a forward target picked during an active call, where a single click
 * forwards the given call participant to the contact's primary number. The favorite factory
 * selects the source with a switch on the content type and returns null after logging any
 * exception. The search-result factory chooses user details, then group details, then the resolved
 * contact. Each constructor passes the entity to the base class and then calls Initialize, which
 * stores the participant id, sets a lazily built context menu and turns off the hover buttons.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using NLog;
using CYTEREN.Localization;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Domain.Services.Search.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.Domain.Services.Call.Phone.Models;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions
{
    public class ForwardEntityStatusFieldViewModel : EntityStatusFieldViewModel
    {
        /// <summary>
        /// Participant whose call is forwarded; assigned only in Initialize.
        /// </summary>
        private string _callParticipantId;

        private ForwardEntityStatusFieldViewModel(
            string callParticipantId,
            UserDetails userDetails,
            IPhoneService? phoneService = null,
            IScheduler? scheduler = null)
            : base(userDetails, phoneService, scheduler)
        {
            Initialize(callParticipantId);
        }

        private ForwardEntityStatusFieldViewModel(
            string callParticipantId,
            GroupDetails groupDetails,
            IPhoneService? phoneService = null) : base(groupDetails, phoneService)
        {
            Initialize(callParticipantId);
        }

        private ForwardEntityStatusFieldViewModel(
            string callParticipantId,
            string name,
            string phoneNumber,
            IPhoneService? phoneService = null,
            IScheduler? scheduler = null)
            : base(name, phoneNumber, phoneService, scheduler)
        {
            Initialize(callParticipantId);
        }

        private ForwardEntityStatusFieldViewModel(
            string callParticipantId,
            ResolvedContact resolvedContact,
            IPhoneService? phoneService = null) : base(resolvedContact, phoneService)
        {
            // The group and resolved-contact constructors pass no scheduler to the base.
            Initialize(callParticipantId);
        }

        public static async Task<ForwardEntityStatusFieldViewModel?> CreateInstanceAsync(
            OneHubFavorite favorite,
            string callParticipantId,
            IEntityDetailsFactory? entityDetailsFactory = null)
        {
            try
            {
                entityDetailsFactory = ValidateUtils.EnsureService(entityDetailsFactory);

                // Arms are tested in order: user content awaits a details lookup by user id,
                // direct-call content uses the stored phone number, and any other content falls
                // back to the favorite's name with an empty number.
                return favorite.Content switch
                {
                    OneHubUserFavoriteContent userContent => await CreateUserEntityStatusFieldViewModelAsync(
                        callParticipantId,
                        () => entityDetailsFactory
                            .CreateUserDetailsByUserIdAsync(userContent.User.Id)),
                    OneHubDirectCallFavoriteContent directCall => new ForwardEntityStatusFieldViewModel(callParticipantId, favorite.Name,
                        directCall.PhoneNumber),
                    _ => new ForwardEntityStatusFieldViewModel(callParticipantId,
                        favorite.Name, string.Empty)
                };
            }
            catch (Exception e)
            {
                // Only the error is logged here; execution continues to the null return below.
                Logger.Error(e, e.Message);
            }

            // Reached only after an exception, because every switch arm returns a value.
            return null;
        }

        /// <summary>
        /// There is no try/catch, so user details win over group details, and the resolved contact
        /// is the final fallback whether or not it is set.
        /// </summary>
        public static ForwardEntityStatusFieldViewModel? CreateInstance(
            SearchResult searchResult,
            string callParticipantId)
        {
            if (searchResult.UserDetails != null)
            {
                return new ForwardEntityStatusFieldViewModel(
                    callParticipantId,
                    searchResult.UserDetails);
            }

            if (searchResult.GroupDetails != null)
            {
                return new ForwardEntityStatusFieldViewModel(
                    callParticipantId,
                    searchResult.GroupDetails);
            }

            return new ForwardEntityStatusFieldViewModel(
                callParticipantId,
                searchResult.ResolvedContact);
        }

        protected override async Task HandleSingleClickAsync()
        {
            // Both single click and the overridden ForwardCallAsync end in the same forward
            // request.
            await ForwardCallAsync();
        }

        private void Initialize(string callParticipantId)
        {
            _callParticipantId = callParticipantId;

            // Invoked each time the menu is needed; the place-call submenu is awaited then, so the
            // entries follow the current EntityStatusViewModel.
            ContextMenuEntries = async () =>
            {
                var contextMenuEntries = new List<ContextMenuEntry>
                {
                    new(
                        LocalizationResource.CommonPlaceCall,
                        ImageManager.GetImageUri("telephone.svg", ImageCategory.Common),
                        EntityStatusViewModel.PlaceCallWithPhoneCommand,
                        null,
                        await EntityStatusViewModel.CreatePlaceCallContextMenuEntriesAsync()),
                    new(
                        LocalizationResource.CommonSendChatMessage,
                        ImageManager.GetImageUri("chat.svg", ImageCategory.Chat),
                        EntityStatusViewModel.ShowRelatedChatCommand),
                    new(
                        LocalizationResource.CommonSendEmail,
                        ImageManager.GetImageUri("mail.svg", ImageCategory.Common),
                        EntityStatusViewModel.SendEmailCommand,
                        null,
                        EntityStatusViewModel.CreateSendEmailContextMenuEntries())
                };

                return contextMenuEntries;
            };

            // Single click triggers the forward; double click does nothing.
            IsSingleClickExecuteActive = true;
            IsDoubleClickExecuteActive = false;
            TransparentBackgroundRequired = true;

            // All hover buttons are hidden, unlike the consultation field, which hides them
            // selectively.
            HoverButtonsVisible = false;
        }

        protected override async Task ForwardCallAsync()
        {
            // Passes Name as well as the destination, which is read when the click happens.
            await PhoneService.ForwardAsync(_callParticipantId, GetDestination(), PhoneNumberSource.Contact, Name);
        }

        private string GetDestination()
        {
            return EntityStatusViewModel.PrimaryPhoneNumber;
        }

        /// <summary>
        /// Awaits the user details first, because constructors cannot be asynchronous.
        /// </summary>
        private static async Task<ForwardEntityStatusFieldViewModel> CreateUserEntityStatusFieldViewModelAsync(
            string callParticipantId,
            Func<Task<UserDetails>> getUserDetails)
        {
            return new ForwardEntityStatusFieldViewModel(
                callParticipantId,
                await getUserDetails());
        }

        private static readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    }
}
