/*
 * Favorite-widget variant of the entity status field that adds a fixed context menu. The menu has
 * grab call, place call, send chat message and send email entries, each wired to a command from
 * the base class or its entity status view model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Controls;

public class FavoriteEntityStatusFieldViewModel : EntityStatusFieldViewModel
{
    #region Constructors

    public FavoriteEntityStatusFieldViewModel(UciFunctionKey uciFunctionKey,
        IUciConnectionService uciConnectionService = null, IPhoneService phoneService = null,
        IScheduler scheduler = null)
        : base(uciFunctionKey, uciConnectionService, phoneService, scheduler)
    {
        // The menu is built once, in the constructor. The phone numbers are copied into a new list
        // at this point, so numbers added later do not reach the place-call entry. The email
        // addresses object is passed as it is.
        ContextMenuEntries = new List<ContextMenuEntry>
        {
            new(LocalizationResource.CommonGrabCall, command: EntityStatusViewModel.GrabCallCommand),
            new(LocalizationResource.CommonPlaceCall, ImageManager.GetIconUri("telephone.svg"),
                command: PlaceCallCommand, parameters: PhoneNumbers.Select(x => x.Number).ToList()),
            new(LocalizationResource.CommonSendChatMessage, ImageManager.GetIconUri("chat.svg"),
                command: ShowRelatedChatCommand),
            new(LocalizationResource.CommonSendEmail, ImageManager.GetIconUri("mail.svg"), command: SendEmailCommand,
                parameters: EmailAddresses)
        };
    }

    #endregion
}
