/*
 * Holds a called-back mark with who set it and when.
 */
namespace CYTEREN.Domain.Services.Journal.Models;

public class OneHubJournalCalledBack
{
    public string Author { get; set; }
    public bool IsCalledBack { get; set; }
    public DateTime Modified { get; set; }
}
