namespace CYTEREN.Domain.Services.Group.Models;

/// <summary>
/// The group whose entries a list shows: all, only the own calls (those of no group), or one group; equal by group id.
/// Kept in the workspace file with the list's filter (XML: created empty, then its properties set).
/// </summary>
public class GroupFilter : IEquatable<GroupFilter>
{
    private const string OwnGroupId = "NON_GROUP";

    public static GroupFilter All { get; } = new(string.Empty, string.Empty, true, false);

    public static GroupFilter Own { get; } = new(OwnGroupId, string.Empty, true, true);

    public GroupFilter() : this(string.Empty)
    {
    }

    public GroupFilter(string groupId, string groupName = "", bool isDefault = false, bool isOwn = false)
    {
        GroupId = isOwn ? OwnGroupId : groupId ?? string.Empty;
        GroupName = groupName ?? string.Empty;
        IsDefault = isDefault;
    }

    public string GroupId { get; init; }

    public string GroupName { get; init; }

    public bool IsDefault { get; init; }

    /// <summary>The filters every list offers before the groups: all and own.</summary>
    public static IEnumerable<GroupFilter> GetDefault() => new[] { All, Own };

    public bool Equals(GroupFilter? other) => other is not null && GroupId == other.GroupId;

    public override bool Equals(object? obj) => Equals(obj as GroupFilter);

    public override int GetHashCode() => GroupId.GetHashCode();

    public static bool operator ==(GroupFilter? left, GroupFilter? right) => left?.Equals(right) ?? right is null;

    public static bool operator !=(GroupFilter? left, GroupFilter? right) => !(left == right);
}
