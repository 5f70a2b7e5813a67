using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

/// <summary>
/// Single-bit flags combined by OR into the int filter a client registers with, where 0 means all
/// events. Example: UccCallEvents | UccFaxEvents = 8 | 64 = 72. The highest bit is 1 &lt;&lt; 14,
/// so every combination fits in an int. An event matches when any of its bits is set in the filter.
/// </summary>
[DataContract(Name = "UccEventTypeFilter")]
public enum UccEventTypeFilter
{
    /// <summary>
    /// Internal only, do NOT use!
    /// </summary>
    [EnumMember]
    UccEventsInternal = 1 << 0,

    /// <summary>
    /// Events for overall connection status
    /// </summary>
    [EnumMember]
    UccServerConnectionEvents = 1 << 1,

    /// <summary>
    /// Events for own functions key states and settings changes
    /// </summary>
    [EnumMember]
    UccOwnStateAndSettingsEvents = 1 << 2,

    /// <summary>
    /// Call related events
    /// </summary>
    [EnumMember]
    UccCallEvents = 1 << 3,

    /// <summary>
    /// List related events
    /// </summary>
    [EnumMember]
    UccListEvents = 1 << 4,

    /// <summary>
    /// File transfer related events
    /// </summary>
    [EnumMember]
    UccFileTransferEvents = 1 << 5,

    /// <summary>
    /// Fax related events
    /// </summary>
    [EnumMember]
    UccFaxEvents = 1 << 6,

    /// <summary>
    /// Redirection related events
    /// </summary>
    [EnumMember]
    UccRedirectionsEvents = 1 << 7,

    /// <summary>
    /// Function keys related events
    /// </summary>
    [EnumMember]
    UccFunctionKeyEvents = 1 << 8,

    /// <summary>
    /// Chat session/messaging related events
    /// </summary>
    [EnumMember]
    UccChatEvents = 1 << 9,

    /// <summary>
    /// Conference related events
    /// </summary>
    [EnumMember]
    UccConferenceEvents = 1 << 10,

    /// <summary>
    /// Wave player related events
    /// </summary>
    [EnumMember]
    UccWavePlayerEvents = 1 << 11,

    /// <summary>
    /// Events used for keep alive detection until Couple WCF is removed
    /// </summary>
    [EnumMember]
    UccKeepAliveEvents = 1 << 12,

    /// <summary>
    /// Events for notification of protocol errors / problems (e.g. number blocking)
    /// </summary>
    [EnumMember]
    UccErrorEvents = 1 << 13,

    /// <summary>
    /// Events used by queue supervisor enhanced applications like dcpQueueSupervisor or custom CRM solution providers
    /// </summary>
    [EnumMember]
    UccIQueueEvents = 1 << 14
}
