/*
 * Abstract base for call and fax list entries, holding the party numbers, group, display name and
 * timing fields that both subclasses fill.
 */
namespace CYTEREN.Domain.Models.Uci.Lists;

public abstract class ListEntry
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool HasName { get; set; }
    public string PhoneNumber { get; set; }
    public string CallerNumber { get; set; }
    public string CallerJabberId { get; set; }
    public string CallerAccountId { get; set; }
    public string CalledNumber { get; set; }
    public string GroupId { get; set; }
    public string GroupName { get; set; }
    public string FormattedDuration { get; set; }
    public DateTime StartTime { get; set; }
    /// <summary>
    /// Both subclasses set this to the same value as StartTime.
    /// </summary>
    public DateTime Timestamp { get; set; }
    public TimeSpan Duration { get; set; }
}
