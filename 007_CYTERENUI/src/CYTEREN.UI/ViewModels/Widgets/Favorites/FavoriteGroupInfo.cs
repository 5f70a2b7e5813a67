/*
 * Immutable pair of a favorite group's id and display name; two instances are equal whenever their
 * GroupId matches, whatever the name, and ToString yields the name for display.
 */
namespace CYTEREN.UI.ViewModels.Widgets.Favorites;

public class FavoriteGroupInfo
{
    public FavoriteGroupInfo(string groupId, string groupName)
    {
        GroupId = groupId;
        GroupName = groupName;
    }

    public string GroupId { get; }

    public string GroupName { get; }

    public override bool Equals(object? obj)
    {
        return obj is FavoriteGroupInfo other && GroupId == other.GroupId;
    }

    public override int GetHashCode()
    {
        return GroupId.GetHashCode();
    }

    public override string ToString()
    {
        return GroupName;
    }
}
