/*
 * A queue's id and display name, nothing more.
 */
namespace CYTEREN.Domain.Services.Queue.Models;

public class OneHubQueue
{
    public string Id { get; set; }
    public string Name { get; set; }
}
