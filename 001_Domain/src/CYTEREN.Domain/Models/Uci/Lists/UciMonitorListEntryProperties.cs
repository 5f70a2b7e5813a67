namespace CYTEREN.Domain.Models.Uci.Lists;

/// <summary>
/// The property a monitor list is ordered by.
/// </summary>
public enum UciMonitorListEntryProperties
{
    MonitorTimeStart
}
