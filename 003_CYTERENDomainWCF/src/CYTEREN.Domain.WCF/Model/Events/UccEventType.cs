/*
 * Kinds of event carried in UccEventBase.EventType, serialised as a data contract. The members
 * have no explicit values, so they are numbered from 0 in declaration order; inserting or
 * reordering members changes the numeric value of every later member. The contract serialiser
 * writes enum values by member name, so renaming a member changes what clients receive.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model.Events;

[DataContract(Name = "UccEventType")]
public enum UccEventType
{
    [EnumMember]
    UccServerConnectionStateEvent,

    [EnumMember]
    UccOwnPresenceEvent,

    [EnumMember]
    UccPhoneSelectionChangedEvent,

    [EnumMember]
    UccNewCallEvent,

    [EnumMember]
    UccCallStateChangedEvent,

    [EnumMember]
    UccCallRemovedEvent,

    [EnumMember]
    UccCallIdChangedEvent,

    [EnumMember]
    UccRedialListChangedEvent,

    [EnumMember]
    UccCdrListChangedEvent,

    [EnumMember]
    UccVoicemailListChangedEvent,

    [EnumMember]
    UccMonitorListChangedEvent,

    [EnumMember]
    UccFaxListChangedEvent,

    [EnumMember]
    UccFileTransmitEvent,

    [EnumMember]
    UccFileReceiveRequestEvent,

    [EnumMember]
    UccNewFaxEvent,

    [EnumMember]
    UccFaxStateChangedEvent,

    [EnumMember]
    UccFaxRemovedEvent,

    [EnumMember]
    UccRedirectionsChangedEvent,

    [EnumMember]
    UccMessageWaitingIndicationInfoEvent,

    [EnumMember]
    UccFunctionKeysChangedEvent,

    [EnumMember]
    UccFunctionKeyStateEvent,

    [EnumMember]
    UccGetRedirectionsForKeyAsyncEvent,

    [EnumMember]
    UccGetCallInfoForKeyAsyncEvent,

    [EnumMember]
    UccSearchFunctionKeyAsyncEvent,

    [EnumMember]
    UccChatSessionEvent,

    [EnumMember]
    UccChatMessageEvent,

    [EnumMember]
    UccNewConferenceEvent,

    [EnumMember]
    UccConferenceRemovedEvent,

    [EnumMember]
    UccNewConferenceCallEvent,

    [EnumMember]
    UccConferenceCallStateChangedEvent,

    [EnumMember]
    UccConferenceCallRemovedEvent,

    [EnumMember]
    UccWavePlaybackStateEvent,

    [EnumMember]
    UccTlsStateChangedEvent,

    [EnumMember]
    UccClientSettingsChangedEvent,

    [EnumMember]
    UccLineConfigChangedEvent,

    [EnumMember]
    UccFmcPhonesChangedEvent,

    [EnumMember]
    UccCallVideoWindowMouseButtonEvent,

    /// <summary>
    /// Queued by UccEventQueue.IsCallbackRegistered to check that a registered client can still be
    /// reached.
    /// </summary>
    [EnumMember]
    UccKeepAliveEvent,

    [EnumMember]
    UccGenericErrorEvent,

    /// <summary>
    /// Internal marker. Enqueue accepts it even while terminating, and ProcessEvents does not
    /// deliver it to clients.
    /// </summary>
    [EnumMember]
    UccEventQueueTerminationEvent,

    [EnumMember]
    UccIQueueAgentsInQueueEvent,

    [EnumMember]
    UccIQueueAgentStateChangedEvent,

    [EnumMember]
    UccIQueueAgentRemovedEvent,

    [EnumMember]
    UccIQueueCallsInQueueEvent,

    [EnumMember]
    UccIQueueCallEvent,

    [EnumMember]
    UccIQueueGroupChangedEvent,

    [EnumMember]
    UccIQueueStatisticsEvent,

    [EnumMember]
    UccIQueueStatisticsChangedEvent,

    [EnumMember]
    UccGroupSettingsChangedEvent
}
