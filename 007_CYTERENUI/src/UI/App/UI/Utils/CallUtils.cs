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
    public static ImageSource GetCallStateImage((UciCallState callGroupCallState, bool callGroupIsConferenceActive) callGroupProperties)
    {
        (UciCallState callGroupCallState, bool callGroupIsConferenceActive) = callGroupProperties;
        return callGroupCallState switch
               {
                   UciCallState.Connected when callGroupIsConferenceActive => ImageManager.GetImageSource("icons", "active_call.svg"),
                   _ => ImageManager.GetImageSource("icons", "incoming_call.svg")
                };
    }

    public static string GetCallStateText(UciCallState callState)
    {
        return callState switch
               {
                   UciCallState.Ringing or UciCallState.Bundle => LocalizationResource.CallStateIncoming,
                   UciCallState.Dialing or UciCallState.EarlyMedia => LocalizationResource.CallStateOutgoing,
                   UciCallState.Connected => LocalizationResource.CallStateConnected,
                   UciCallState.Parked => LocalizationResource.CallStateParked,
                   UciCallState.Conference => LocalizationResource.CommonConference,
                   UciCallState.LoginLogout => LocalizationResource.CallStateLoginLogout,
                   UciCallState.GetMessages => LocalizationResource.CommonVoicemail,
                   UciCallState.GetMessagesMain => LocalizationResource.CallStateVoicemailMain,
                   UciCallState.Consult => LocalizationResource.CallStateConsult,
                   UciCallState.ConferenceConsult => LocalizationResource.CallStateConferenceConsult,
                   UciCallState.ConsultationActive => LocalizationResource.CallStateConferenceInactive,
                   UciCallState.CcbsReachedUser => LocalizationResource.CallStateCCBS,
                   UciCallState.Disconnected => LocalizationResource.CallStateHangup,
                   _ => string.Empty
               };
    }

    public static ICallActionViewModel? CreateCallAction(CallGroupProxy callGroupProxy, CallParticipantProxy callParticipantProxy, UciCallState uciCallState, bool isAnswerCallPossible)
    {
        if (callParticipantProxy.IsDoorLineCall)
        {
            return new DoorLineCallActionViewModel(callParticipantProxy);
        }

        return uciCallState switch
               {
                   UciCallState.Unknown => null,
                   UciCallState.Dialing when !isAnswerCallPossible => new OutgoingCallActionViewModel(callParticipantProxy),
                   UciCallState.EarlyMedia when !isAnswerCallPossible => new OutgoingCallActionViewModel(callParticipantProxy),
                   UciCallState.Connected => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.Parked => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.Conference => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.Consult => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.ConferenceConsult => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.ConsultationActive => new ConferenceInactiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.CcbsReachedUser => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   UciCallState.Disconnected => new ActiveCallActionViewModel(callGroupProxy, callParticipantProxy),
                   _ => new IncomingCallActionViewModel(callParticipantProxy)
               };
    }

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
            case UciCallState.Ringing:
                callGroupActionViewModels = GetRingingCallGroupActionViewModels(isDoorLineCall, hasPremiumLicence);

                break;
            case UciCallState.Connected:
                callGroupActionViewModels = GetConnectedCallGroupActionViewModels(callHasConsultationCall, isDoorLineCall, hasPremiumLicence);

                break;
            case UciCallState.Conference:
            case UciCallState.ConsultationActive:
                callGroupActionViewModels = GetConferenceCallGroupActionViewModels(isConferenceAdmin, hasPremiumLicence);
                isExtrasRequired          = false;

                break;
            case UciCallState.Consult:
                callGroupActionViewModels = GetConsultCallGroupActionViewModels(hasPremiumLicence);

                break;
            case UciCallState.ConferenceConsult:
                callGroupActionViewModels = GetConferenceConsultCallGroupActionViewModels(hasPremiumLicence);

                break;
        }

        callGroupActionViewModels.AddRange(GetDefaultCallGroupActionViewModels(allowCollaboration, isExtrasRequired));

        return callGroupActionViewModels.OrderBy(x => x.Position).ToList();
    }

    private static List<CallGroupActionViewModel> GetRingingCallGroupActionViewModels(bool isDoorLineCall, bool hasPremiumLicence)
    {
        var viewModels = new List<CallGroupActionViewModel>();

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
        if (callParticipantProxy == null)
        {
            return null;
        }

        return participantAction switch
               {
                   ParticipantAction.Conference => new ConferenceActionMenuViewModel(callParticipantProxy),
                   ParticipantAction.Chat => new ChatActionMenuViewModel(callParticipantProxy.PeerJabberId),
                   ParticipantAction.Forward => new ForwardActionMenuViewModel(callParticipantProxy),
                   ParticipantAction.Hold => new ConsultationActionMenuViewModel(callParticipantProxy),
                   ParticipantAction.Extras => new ExtrasActionMenuViewModel(callParticipantProxy),
                   ParticipantAction.Voicemail => new VoicemailActionMenuViewModel(callParticipantProxy.CallParticipantId),
                   _ => null
               };
    }

    public static CallGroupInstantActionViewModel? CreateInstantAction(Domain.Models.Calls.CallParticipant? callParticipant, ParticipantAction participantAction)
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
