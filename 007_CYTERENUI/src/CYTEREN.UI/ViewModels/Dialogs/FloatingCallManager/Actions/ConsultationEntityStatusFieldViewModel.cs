/*
 * Builds a status field for a contact picked during an active call, where a single click places a
 * consultation call from the given participant's call to the contact's primary number. Two
 * factories produce it, one from a favorite (async, may look up user details) and one from a
 * search result. Every private constructor hands the entity data to the base class and then calls
 * Initialize. Initialize stores the participant id, installs a lazily built context menu and sets
 * click and hover flags, hiding the forward hover button in conferences. ForwardCallAsync is
 * overridden so forwarding also targets that participant and the primary number.
 */
using System.Collections.Generic;
using System.Reactive.Concurrency;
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
using System;
using System.Threading.Tasks;
using CYTEREN.Domain.Services.Call.Phone.Models;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions
{
    public class ConsultationEntityStatusFieldViewModel : EntityStatusFieldViewModel
    {
        /// <summary>
        /// Id of the call participant the consultation or forward acts on; set only in Initialize.
        /// </summary>
        private string _callParticipantId;

        private ConsultationEntityStatusFieldViewModel(
            string callParticipantId,
            bool isConference,
            UserDetails userDetails,
            IPhoneService? phoneService = null,
            IScheduler? scheduler = null)
            : base(userDetails, phoneService, scheduler)
        {
            Initialize(callParticipantId, isConference);
        }

        private ConsultationEntityStatusFieldViewModel(
            string callParticipantId,
            bool isConference,
            GroupDetails groupDetails,
            IPhoneService? phoneService = null) : base(groupDetails, phoneService)
        {
            // Unlike the user and name constructors, the group and resolved-contact constructors
            // pass no scheduler to the base.
            Initialize(callParticipantId, isConference);
        }

        private ConsultationEntityStatusFieldViewModel(
            string callParticipantId,
            bool isConference,
            string name,
            string phoneNumber,
            IPhoneService? phoneService = null,
            IScheduler? scheduler = null)
            : base(name, phoneNumber, phoneService, scheduler)
        {
            Initialize(callParticipantId, isConference);
        }

        private ConsultationEntityStatusFieldViewModel(
            string callParticipantId,
            bool isConference,
            ResolvedContact resolvedContact,
            IPhoneService? phoneService = null) : base(resolvedContact, phoneService)
        {
            Initialize(callParticipantId, isConference);
        }

        /// <summary>
        /// Picks the source by the favorite's content type: user content triggers an awaited
        /// details lookup, direct-call content uses its stored number, and anything else gets the
        /// favorite's name with an empty number.
        /// </summary>
        public static async Task<ConsultationEntityStatusFieldViewModel?> CreateInstanceAsync(
            OneHubFavorite favorite,
            string callParticipantId,
            bool isConference,
            IEntityDetailsFactory? entityDetailsFactory = null)
        {
            try
            {
                // Inside the try, so a failure to resolve the factory is also logged and turned
                // into null.
                entityDetailsFactory = ValidateUtils.EnsureService(entityDetailsFactory);

                if (favorite.Content is OneHubUserFavoriteContent userContent)
                {
                    // A failed lookup by user id throws into the catch below, so the caller
                    // receives null rather than a field.
                    return await CreateUserEntityStatusFieldViewModelAsync(
                        callParticipantId, isConference, () => entityDetailsFactory.CreateUserDetailsByUserIdAsync(userContent.User.Id));
                }

                if (favorite.Content is OneHubDirectCallFavoriteContent directCall)
                {
                    return new ConsultationEntityStatusFieldViewModel(
                        callParticipantId,
                        isConference,
                        favorite.Name,
                        directCall.PhoneNumber);
                }

                // For example, a favorite named "Reception" whose content is neither kind yields a
                // field with that name and phone number string.Empty.
                return new ConsultationEntityStatusFieldViewModel(
                    callParticipantId,
                    isConference,
                    favorite.Name,
                    string.Empty);
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed; callers must handle a null result.
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Prefers user details, then group details, and otherwise uses the resolved contact;
        /// unlike the favorite factory there is no try/catch here.
        /// </summary>
        public static ConsultationEntityStatusFieldViewModel? CreateInstance(
            SearchResult searchResult,
            string callParticipantId,
            bool isConference)
        {
            if (searchResult.UserDetails != null)
            {
                return new ConsultationEntityStatusFieldViewModel(
                    callParticipantId,
                    isConference,
                    searchResult.UserDetails);
            }

            if (searchResult.GroupDetails != null)
            {
                return new ConsultationEntityStatusFieldViewModel(
                    callParticipantId,
                    isConference,
                    searchResult.GroupDetails);
            }

            return new ConsultationEntityStatusFieldViewModel(
                callParticipantId,
                isConference,
                searchResult.ResolvedContact);
        }

        protected override async Task HandleSingleClickAsync()
        {
            await ConsultationCallAsync();
        }

        private void Initialize(string callParticipantId, bool isConference)
        {
            _callParticipantId = callParticipantId;

            // The list is rebuilt each time the delegate is invoked, and the place-call submenu is
            // awaited at that point, so it reflects EntityStatusViewModel as it is when the menu
            // opens.
            ContextMenuEntries = async () =>
            {
                var contextMenuEntries = new List<ContextMenuEntry>
                {
                    new(LocalizationResource.CommonPlaceCall,
                        ImageManager.GetImageUri("telephone.svg", ImageCategory.Common),
                        EntityStatusViewModel.PlaceCallWithPhoneCommand,
                        null,
                        await EntityStatusViewModel.CreatePlaceCallContextMenuEntriesAsync()),
                    new(LocalizationResource.CommonSendChatMessage,
                        ImageManager.GetImageUri("chat.svg", ImageCategory.Chat),
                        EntityStatusViewModel.ShowRelatedChatCommand),
                    new(LocalizationResource.CommonSendEmail,
                        ImageManager.GetImageUri("mail.svg", ImageCategory.Common), EntityStatusViewModel.SendEmailCommand, null,
                        EntityStatusViewModel.CreateSendEmailContextMenuEntries())
                };

                return contextMenuEntries;
            };

            // A single click runs HandleSingleClickAsync (the consultation call); double click is
            // off.
            IsSingleClickExecuteActive = true;
            IsDoubleClickExecuteActive = false;
            TransparentBackgroundRequired = true;
            HidePlaceCallHoverButton = true;
            HideShowRelatedChatHoverButton = true;
            // The forward hover button stays available only for non-conference calls.
            HideForwardHoverButton = isConference;
        }

        protected override async Task ForwardCallAsync()
        {
            await PhoneService.ForwardAsync(_callParticipantId, GetDestination(), PhoneNumberSource.Contact, Name);
        }

        private async Task ConsultationCallAsync()
        {
            // Argument order differs from ForwardAsync: destination first, then participant id.
            await PhoneService.PlaceConsultationCallAsync(GetDestination(), _callParticipantId, PhoneNumberSource.Contact);
        }

        private string GetDestination()
        {
            // Read at click time, so the number current when the user acts is used.
            return EntityStatusViewModel.PrimaryPhoneNumber;
        }

        /// <summary>
        /// Awaits the user details before constructing, since a constructor cannot await.
        /// </summary>
        private static async Task<ConsultationEntityStatusFieldViewModel> CreateUserEntityStatusFieldViewModelAsync(
            string callParticipantId,
            bool isConference,
            Func<Task<UserDetails>> getUserDetails)
        {
            return new ConsultationEntityStatusFieldViewModel(
                callParticipantId,
                isConference,
                await getUserDetails());
        }

        private static readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    }
}
