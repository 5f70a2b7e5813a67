/*
 * The actions that can be offered for a participant of a call.
 */
namespace CYTEREN.UI.Models.Calls;

public enum ParticipantAction
{
    Chat,
    Conference,
    ConferenceConsult,
    Consultation,
    Extras,
    Forward,
    Hold,
    Transfer,
    TransferConsult,
    Voicemail
}
