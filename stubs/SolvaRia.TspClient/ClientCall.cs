// Stand-in for the call model of SolvaRia.TspClient (client of the maker's TAPI service provider).
namespace SolvaRia.TspClient.Model;

public enum ClientCallState
{
    None,
    Incoming,
    Dialing,
    Ringing,
    Progress,
    Connected,
    OnHold,
    Disconnected,
    OnHoldPendingTransfer,
    OnHoldPendingConference,
    OnHoldWithNoAccess,
    Conferenced,
}

public enum CallForwardType
{
    None,
    CallForwardInteractive,
    CallForwardUnconditional,
    CallForwardOnBusy,
    CallForwardOnTimeout,
    CallPickedUp,
    CallBlindTransfer,
    CallTransfer,
    CallBlindTransferReturn,
}

/// <summary>A call as the client reports it to the TAPI line.</summary>
public class ClientCall
{
    public string ClientCallId { get; set; }
    public ClientCallState ClientCallState { get; set; }
    public CallForwardType ForwardType { get; set; }
    public string ForwarderName { get; set; }
    public string ForwarderNumber { get; set; }
    public bool IsCaller { get; set; }
    public string OwnName { get; set; }
    public string OwnNumber { get; set; }
    public string PeerName { get; set; }
    public string PeerNumber { get; set; }
    public int CallReason { get; set; }
}
