/*
 * Describes one action entry of a call group, built from a ParticipantAction: its title, icon,
 * position and enabled state. The constructor fills the title and icon from fixed mappings unless
 * the caller supplies them. After construction only IsEnabled can change.
 */
using System;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Calls;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions
{
    public class CallGroupActionViewModel
    {
        public bool IsEnabled { get; set; }

        public string Title { get; }

        public Uri ImageUri { get; }

        public ParticipantAction ParticipantAction { get; }

        public int Position { get; }

        public CallGroupActionViewModel(ParticipantAction participantAction, int position, bool isEnabled, string title = null, string imageName = "")
        {
            // Only a null title falls back to the lookup; an explicitly passed empty string is
            // kept as the title.
            Title = title ?? GetTitle(participantAction);
            ImageUri = GetImageUri(participantAction, imageName);
            ParticipantAction = participantAction;
            Position = position;
            IsEnabled = isEnabled;
        }

        private string GetTitle(ParticipantAction participantAction)
        {
            switch (participantAction)
            {
                case ParticipantAction.Conference:
                case ParticipantAction.ConferenceConsult:
                    // Conference and ConferenceConsult share one title.
                    return LocalizationResource.CommonConference;
                case ParticipantAction.Chat:
                    return LocalizationResource.CommonChat;
                case ParticipantAction.Forward:
                    return LocalizationResource.CommonRedirection;
                case ParticipantAction.Hold:
                    return LocalizationResource.CallActionHold;
                case ParticipantAction.Extras:
                    return LocalizationResource.CallActionExtras;
                case ParticipantAction.Voicemail:
                    return LocalizationResource.CommonVoicemail;
                case ParticipantAction.TransferConsult:
                    return LocalizationResource.CallActionTransferConsult;
                // Any action not listed above gets an empty title.
                default:
                    return string.Empty;
            }
        }

        private Uri GetImageUri(ParticipantAction participantAction, string imageName = "")
        {
            // A caller-supplied image name overrides the action mapping.
            if (!string.IsNullOrEmpty(imageName))
            {
                return ImageManager.GetIconUri(imageName);
            }

            switch (participantAction)
            {
                case ParticipantAction.Conference:
                case ParticipantAction.ConferenceConsult:
                    imageName = "meeting.svg";
                    break;

                case ParticipantAction.Chat:
                    imageName = "chat.svg";
                    break;

                case ParticipantAction.Forward:
                // TransferConsult shares the forward icon, though its title differs.
                case ParticipantAction.TransferConsult:
                    imageName = "redirect.svg";
                    break;

                case ParticipantAction.Hold:
                    imageName = "hold.svg";
                    break;

                case ParticipantAction.Extras:
                    imageName = "dotted_horizontal.svg";
                    break;

                case ParticipantAction.Voicemail:
                    imageName = "voicemail.svg";
                    break;
            }
            
            // For an action without a mapping, imageName keeps the value passed in (null or empty)
            // and is handed to GetIconUri unchanged.
            return ImageManager.GetIconUri(imageName);
        }
    }
}
