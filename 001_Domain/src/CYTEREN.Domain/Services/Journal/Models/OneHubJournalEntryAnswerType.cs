/*
 * Outcome of a call; MissedCall is another name for Missed.
 */
namespace CYTEREN.Domain.Services.Journal.Models;

public enum OneHubJournalEntryAnswerType
{
    Success,
    Missed,
    MissedCall = Missed
}
