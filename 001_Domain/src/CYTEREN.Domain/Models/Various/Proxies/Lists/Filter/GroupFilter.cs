namespace CYTEREN.Domain.Services.Group.Models;

/// <summary>
/// The group whose entries a list shows: all, or only the own calls (those of no group).
/// </summary>
public class GroupFilter
{
    public static GroupFilter All { get; } = new(string.Empty);

    public static GroupFilter Own { get; } = new("NON_GROUP");

    private GroupFilter(string groupId)
    {
        GroupId = groupId;
    }

    public string GroupId { get; }
}
