/*
 * A mailbox's id and display name, nothing more.
 */
namespace CYTEREN.Domain.Services.Redirect.Models;

public class OneHubMailbox
{
    public string Id { get; set; }
    public string Name { get; set; }
}
