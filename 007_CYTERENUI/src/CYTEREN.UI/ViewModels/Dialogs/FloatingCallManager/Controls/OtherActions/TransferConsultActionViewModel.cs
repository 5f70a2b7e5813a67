/*
 * Runs an immediate transfer for a call participant, choosing the phone service call from the
 * participant's state at the moment Action runs.
 */
using ReactiveUI;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Phone.Interfaces;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions
{
    public class TransferConsultActionViewModel : Base.CallGroupInstantActionViewModel
    {
        private readonly IPhoneService _phoneService;
        private readonly CallParticipant _callParticipant;

        /// <summary>
        /// Only the participant and the phone service are stored here; the call state is read
        /// later, in Action.
        /// </summary>
        public TransferConsultActionViewModel(CallParticipant callParticipant, IPhoneService phoneService = null)
        {
            _callParticipant = callParticipant;
            _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
        }

        public override void Action()
        {
            // Established transfers against ConsultationCallReference, ConsultationCallInitiated
            // transfers the consultation call itself, and every other state does nothing.
            switch (_callParticipant.UciCallState)
            {
                case UciCallState.Established:
                    _phoneService.Transfer(_callParticipant.CallParticipantId, _callParticipant.ConsultationCallReference);
                    break;
                case UciCallState.ConsultationCallInitiated:
                    _phoneService.TransferConsultationCall(_callParticipant.CallParticipantId);
                    break;
            }
        }
    }
}
