/*
 * Maps a call journal entry's answer type and direction to a list icon and to a localized status
 * text. Both methods branch the same way on Success and Missed. Any other answer type falls back
 * to a default, which differs between the two methods.
 */
using System.Windows.Media;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.UI.Various;
using CYTEREN.Localization;

namespace CYTEREN.UI.Utils;

public static class CallListUtils
{
    /// <summary>
    /// Inbound calls get the incoming icons and outbound calls the outgoing ones, so a missed
    /// outbound call shows the unsuccessful outgoing icon.
    /// </summary>
    public static ImageSource GetCallStateImage(OneHubJournalEntryAnswerType answerType, bool inbound)
    {
        switch (answerType)
        {
            case (OneHubJournalEntryAnswerType.Success):
                if (inbound) return ImageManager.GetImageSource("incoming_answered_call.svg", ImageCategory.Lists);
                if (!inbound) return ImageManager.GetImageSource("outgoing_successful_call.svg", ImageCategory.Lists);
                break;

            case (OneHubJournalEntryAnswerType.Missed):
                if (inbound) return ImageManager.GetImageSource("incoming_missed_call.svg", ImageCategory.Lists);
                if (!inbound) return ImageManager.GetImageSource("outgoing_unsuccessful_call.svg", ImageCategory.Lists);
                break;
        }

        // Any answer type other than Success or Missed shows the incoming missed icon, whatever
        // the direction.
        return ImageManager.GetImageSource("incoming_missed_call.svg", ImageCategory.Lists);
    }

    public static string GetCallStateText(OneHubJournalEntryAnswerType answerType, bool inbound)
    {
        switch (answerType)
        {
            case (OneHubJournalEntryAnswerType.Success):
                if (inbound) return LocalizationResource.CallListCallAnsweredInbound;
                if (!inbound) return LocalizationResource.CallListCallAnsweredOutbound;
                break;

            case (OneHubJournalEntryAnswerType.Missed):
                if (inbound) return LocalizationResource.CallListCallMissedInbound;
                if (!inbound) return LocalizationResource.CallListCallMissedOutbound;
                break;
        }

        // Unlike the icon method, an unknown answer type yields an empty text, not a missed-call
        // fallback.
        return string.Empty;
    }
}
