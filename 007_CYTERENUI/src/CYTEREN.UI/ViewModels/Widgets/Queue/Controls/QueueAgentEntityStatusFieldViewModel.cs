/*
 * Builds the queue-agent version of an entity status field, whose context menu offers four actions
 * on the agent: grab a call, place a call, send a chat message and send an email. The menu entries
 * call commands exposed by the inherited EntityStatusViewModel. The place-call and send-email
 * entries also carry submenus that EntityStatusViewModel builds.
 */
using System.Collections.Generic;
using System.Reactive.Concurrency;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;

namespace CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

// ReSharper disable once ClassCanBeSealed.Global ; public
public class QueueAgentEntityStatusFieldViewModel : EntityStatusFieldViewModel
{
    public QueueAgentEntityStatusFieldViewModel(
        UserDetails userDetails,
        IPhoneService? phoneService = null,
        IScheduler? scheduler = null
    ) : base(userDetails, phoneService, scheduler)
    {
        // The menu is a delegate, so entries are rebuilt each time it runs. The place-call submenu
        // is awaited on every run, while the email submenu is built synchronously. Grab call
        // passes null where the other entries pass an icon URI.
        ContextMenuEntries = async () =>
        [
            new ContextMenuEntry(
                LocalizationResource.CommonGrabCall,
                null,
                EntityStatusViewModel.GrabCallCommand
            ),
            new ContextMenuEntry(
                LocalizationResource.CommonPlaceCall,
                ImageManager.GetImageUri("telephone.svg", ImageCategory.Common),
                EntityStatusViewModel.PlaceCallWithPhoneCommand,
                null,
                await EntityStatusViewModel.CreatePlaceCallContextMenuEntriesAsync()
            ),
            new ContextMenuEntry(
                LocalizationResource.CommonSendChatMessage,
                ImageManager.GetImageUri("chat.svg", ImageCategory.Chat),
                EntityStatusViewModel.ShowRelatedChatCommand
            ),
            new ContextMenuEntry(
                LocalizationResource.CommonSendEmail,
                ImageManager.GetImageUri("mail.svg", ImageCategory.Common),
                EntityStatusViewModel.SendEmailCommand,
                null,
                EntityStatusViewModel.CreateSendEmailContextMenuEntries()
            )
        ];
    }
}
