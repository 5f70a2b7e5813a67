/*
 * Connection state sent in UccServerConnectionStateEvent and returned by
 * IConnectionApi.ConnectionState.
 */
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

[DataContract(Name = "UccServerConnectionState")]
public enum UccServerConnectionState
{
    [EnumMember]
    ConnectionStateLoggedOut = 0,

    [EnumMember]
    ConnectionStateConnectingUci = 1,

    [EnumMember]
    ConnectionStateUciConnectionFailed = 2,

    [EnumMember]
    ConnectionStateLoggedIn = 3,

    /// <summary>
    /// Aliases share values with LoggedIn (3) and LoggedOut (0) and are not marked as enum members.
    /// </summary>
    Connected = ConnectionStateLoggedIn,
    Disconnected = ConnectionStateLoggedOut
}
