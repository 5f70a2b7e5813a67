/*
 * Names one phone of the user, keyed by its id.
 */
namespace CYTEREN.Domain.Services.Me.Models;

public class OneHubPhone
{
    public string Id { get; set; }
    public string Name { get; set; }
}
