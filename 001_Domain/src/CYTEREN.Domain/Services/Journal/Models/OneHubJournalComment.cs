/*
 * Holds an entry's comment text with its author and change time.
 */
namespace CYTEREN.Domain.Services.Journal.Models;

public class OneHubJournalComment
{
    public string Author { get; set; }
    public DateTime Modified { get; set; }
    public string Text { get; set; }
}
