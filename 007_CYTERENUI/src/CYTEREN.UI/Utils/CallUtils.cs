/*
 * Turns call states and flags into what the floating call manager displays: a state icon, a
 * localized state label, the per-participant call action view model, and the ordered group action
 * buttons. SelectGroupActions picks a state-specific list through the private
 * Get…CallGroupActionViewModels helpers, appends the chat and extras defaults, then sorts
 * everything by Position. A chosen ParticipantAction is later turned into either a menu
 * (CreateActionMenu) or an instant action (CreateInstantAction). The two switches cover disjoint
 * actions, so an action yields at most one of the two. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Calls;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions.Base;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;

namespace CYTEREN.UI.Utils;

public static class CallUtils
{
    /// <summary>
    /// Only a connected call whose conference flag is set gets the active icon. Every other
    /// combination, including a connected call with the flag false, falls to the incoming icon.
    /// </summary>
    public static ImageSource GetCallStateImage((UciCallState callGroupCallState, bool callGroupIsConferenceActive) callGroupProperties)
    {
        (UciCallState callGroupCallState, bool callGroupIsConferenceActive) = callGroupProperties;
        return callGroupCallState switch
               {
                   UciCallState.CallStateConnected when callGroupIsConferenceActive => ImageManager.GetImageSource("active_call.svg"),
                   _ => ImageManager.GetImageSource("incoming_call.svg")
                };
    }

    public static string GetCallStateText(UciCallState callState)
    {
        // Several states share a label: Ringing and Incoming both read as incoming, and Outgoing
        // and Ringback both read as outgoing. Any state not listed, such as CallStateNone, yields
        // an empty string instead of throwing.
        return callState switch
               {
                   UciCallState.CallStateRinging or UciCallState.CallStateIncoming => LocalizationResource.CallStateIncoming,
                   UciCallState.CallStateOutgoing or UciCallState.CallStateRingback => LocalizationResource.CallStateOutgoing,
                   UciCallState.CallStateConnected => LocalizationResource.CallStateConnected,
                   UciCallState.CallStateParked => LocalizationResource.CallStateParked,
                   UciCallState.CallStateConferenceActive => LocalizationResource.CommonConference,
                   UciCallState.CallStateLoginLogout => LocalizationResource.CallStateLoginLogout,
                   UciCallState.CallStateVoicemailLinked => LocalizationResource.CommonVoicemail,
                   UciCallState.CallStateVoicemailMain => LocalizationResource.CallStateVoicemailMain,
                   UciCallState.CallStateConsult => LocalizationResource.CallStateConsult,
                   UciCallState.CallStateConferenceConsult => LocalizationResource.CallStateConferenceConsult,
                   UciCallState.CallStateConferenceInactive => LocalizationResource.CallStateConferenceInactive,
                   UciCallState.CallStateCCBS => LocalizationResource.CallStateCCBS,
                   UciCallState.CallStateHangup => LocalizationResource.CallStateHangup,
                   _ => string.Empty
               };
    }

    public static ICallActionViewModel? CreateCallAction(CallGroupProxy callGroupProxy, CallParticipantProxy callParticipantProxy, UciCallState uciCallState, bool isAnswerCallPossible)
    {
        // The door check runs before the state switch, so a participant that can open a door
        // always gets the door line action, whatever its call state.
        if (callParticipantProxy.IsOpenDoorPossible)
        {
            return new DoorLineCallActionViewModel(callParticipantProxy);
        }

        // Outgoing and Ringback map to the outgoing action only while answering is not possible.
        // With isAnswerCallPossible true they fall to the default arm and get the incoming action,
        // as do Ringing, Incoming and every other unlisted state. Only CallStateNone yields null.
        return uciCallState switch
               {
                   UciCallState.CallStateNone => null,
                   UciCallState.CallStateOutgoing when !isAnswerCallPossible => new OutgoingCallActionViewModel(callParticipantProxy),
                   UciCallState.CallStateRingback when !isAnswerCallPossible => new OutgoingCallActionViewModel(callParticipantProxy),
                   UciCallState.CallStateConnected => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.CallStateParked => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.CallStateConferenceActive => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.CallStateConsult => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.CallStateConferenceConsult => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.CallStateConferenceInactive => new ConferenceInactiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.CallStateCCBS => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.CallStateHangup => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   _ => new IncomingCallActionViewModel(callParticipantProxy)
               };
    }

    /// <summary>
    /// States outside the switch, for example Outgoing, keep the empty starting list, so only the
    /// default buttons are returned for them.
    /// </summary>
    public static List<CallGroupActionViewModel> SelectGroupActions(UciCallState uciCallState,
                                                                    bool          allowCollaboration,
                                                                    bool          callHasConsultationCall,
                                                                    bool          isConferenceAdmin,
                                                                    bool          isDoorLineCall,
                                                                    bool          hasPremiumLicence)
    {
        var  callGroupActionViewModels = new List<CallGroupActionViewModel>();
        bool isExtrasRequired          = true;

        switch (uciCallState)
        {
            case UciCallState.CallStateRinging:
                callGroupActionViewModels = GetRingingCallGroupActionViewModels(isDoorLineCall, hasPremiumLicence);

                break;
            case UciCallState.CallStateConnected:
                callGroupActionViewModels = GetConnectedCallGroupActionViewModels(callHasConsultationCall, isDoorLineCall, hasPremiumLicence);

                break;
            case UciCallState.CallStateConferenceActive:
            case UciCallState.CallStateConferenceInactive:
                callGroupActionViewModels = GetConferenceCallGroupActionViewModels(isConferenceAdmin, hasPremiumLicence);
                // The conference states are the only case that drops the Extras button; every
                // other state keeps it.
                isExtrasRequired          = false;

                break;
            case UciCallState.CallStateConsult:
                callGroupActionViewModels = GetConsultCallGroupActionViewModels(hasPremiumLicence);

                break;
            case UciCallState.CallStateConferenceConsult:
                callGroupActionViewModels = GetConferenceConsultCallGroupActionViewModels(hasPremiumLicence);

                break;
        }

        // The defaults are appended after the state buttons, and the final sort places them by
        // their positions.
        callGroupActionViewModels.AddRange(GetDefaultCallGroupActionViewModels(allowCollaboration, isExtrasRequired));

        // OrderBy is a stable sort, so entries sharing a Position keep their insertion order.
        // Example: a connected call with a consultation call and collaboration allowed gives
        // TransferConsult(1), ConferenceConsult(1), Chat(3), Extras(4), in that order.
        return callGroupActionViewModels.OrderBy(x => x.Position).ToList();
    }

    private static List<CallGroupActionViewModel> GetRingingCallGroupActionViewModels(bool isDoorLineCall, bool hasPremiumLicence)
    {
        var viewModels = new List<CallGroupActionViewModel>();

        // A ringing door line call gets no forward or voicemail buttons, leaving only the
        // defaults.
        if (!isDoorLineCall)
        {
            viewModels.Add(new CallGroupActionViewModel(ParticipantAction.Forward, 1, hasPremiumLicence));
            viewModels.Add(new CallGroupActionViewModel(ParticipantAction.Voicemail, 2, hasPremiumLicence));
        }

        return viewModels;
    }

    private static List<CallGroupActionViewModel> GetConnectedCallGroupActionViewModels(bool callHasConsultationCall, bool isDoorLineCall, bool hasPremiumLicence)
    {
        if (isDoorLineCall)
        {
            return new List<CallGroupActionViewModel>();
        }

        // Each entry switches on whether a consultation call exists: Hold becomes TransferConsult
        // and Conference becomes ConferenceConsult. The second entry also moves from position 2 to
        // 1, so both consult actions share position 1.
        return new List<CallGroupActionViewModel>
               {
                       callHasConsultationCall
                               ? new CallGroupActionViewModel(ParticipantAction.TransferConsult, 1, hasPremiumLicence)
                               : new CallGroupActionViewModel(ParticipantAction.Hold, 1, hasPremiumLicence),
                       callHasConsultationCall
                               ? new CallGroupActionViewModel(ParticipantAction.ConferenceConsult, 1, hasPremiumLicence)
                               : new CallGroupActionViewModel(ParticipantAction.Conference, 2, hasPremiumLicence)
               };
    }

    private static List<CallGroupActionViewModel> GetConferenceCallGroupActionViewModels(bool isConferenceAdmin, bool hasPremiumLicence)
    {
        var viewModels = new List<CallGroupActionViewModel>();

        // Non-admins in a conference get no state-specific button. Because Extras is also dropped
        // for conferences, they end up with only Chat or with an empty list.
        if (isConferenceAdmin)
        {
            viewModels.Add(new CallGroupActionViewModel(ParticipantAction.Conference, 2, hasPremiumLicence));
        }

        return viewModels;
    }

    private static List<CallGroupActionViewModel> GetConsultCallGroupActionViewModels(bool hasPremiumLicence)
    {
        return new List<CallGroupActionViewModel>
               {
                       new CallGroupActionViewModel(ParticipantAction.TransferConsult, 1, hasPremiumLicence),
                       new CallGroupActionViewModel(ParticipantAction.ConferenceConsult, 1, hasPremiumLicence)
               };
    }

    private static List<CallGroupActionViewModel> GetConferenceConsultCallGroupActionViewModels(bool hasPremiumLicence)
    {
        return new List<CallGroupActionViewModel>
               {
                       new CallGroupActionViewModel(ParticipantAction.ConferenceConsult, 1, hasPremiumLicence, LocalizationResource.CommonAdd, "add_contact.svg")
               };
    }

    private static List<CallGroupActionViewModel> GetDefaultCallGroupActionViewModels(bool allowCollaboration, bool isExtrasRequired)
    {
        var viewModels = new List<CallGroupActionViewModel>();

        if (allowCollaboration)
        {
            // The third argument is fixed to true here instead of taken from hasPremiumLicence,
            // unlike the state-specific buttons. Positions 3 and 4 put these after the state
            // buttons, which use 1 and 2.
            viewModels.Add(new CallGroupActionViewModel(ParticipantAction.Chat, 3, true));
        }

        if (isExtrasRequired)
        {
            viewModels.Add(new CallGroupActionViewModel(ParticipantAction.Extras, 4, true));
        }

        return viewModels;
    }

    public static CallGroupActionMenuViewModel? CreateActionMenu(CallParticipantProxy callParticipantProxy, ParticipantAction participantAction)
    {
        // A null participant yields null for every action.
        if (callParticipantProxy == null)
        {
            return null;
        }

        // The Chat and Voicemail menus receive only an identifier from the proxy (PeerUserId and
        // CallParticipantId), and Hold opens the consultation menu. TransferConsult and
        // ConferenceConsult return null here; CreateInstantAction is the method that builds them.
        return participantAction switch
               {
                   ParticipantAction.Conference => new ConferenceActionMenuViewModel(callParticipantProxy),
                   ParticipantAction.Chat => new ChatActionMenuViewModel(callParticipantProxy.PeerUserId),
                   ParticipantAction.Forward => new ForwardActionMenuViewModel(callParticipantProxy),
                   ParticipantAction.Hold => new ConsultationActionMenuViewModel(callParticipantProxy),
                   ParticipantAction.Extras => new ExtrasActionMenuViewModel(callParticipantProxy),
                   ParticipantAction.Voicemail => new VoicemailActionMenuViewModel(callParticipantProxy.CallParticipantId),
                   _ => null
               };
    }

    /// <summary>
    /// Takes the domain CallParticipant rather than the UI proxy. Only the two consult actions
    /// produce a view model; everything else, and a null participant, returns null.
    /// </summary>
    public static CallGroupInstantActionViewModel? CreateInstantAction(Domain.Services.Call.Phone.Models.CallParticipant? callParticipant, ParticipantAction participantAction)
    {
        if (callParticipant == null)
        {
            return null;
        }

        return participantAction switch
               {
                   ParticipantAction.TransferConsult => new TransferConsultActionViewModel(callParticipant),
                   ParticipantAction.ConferenceConsult => new ConferenceConsultActionViewModel(callParticipant),
                   _ => null
               };
    }
}
