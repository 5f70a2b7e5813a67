namespace CYTEREN.Domain.Services.Journal.Models;

public enum OneHubJournalEntryAnswerType
{
    Missed,
    MissedCall,
    Success
}
