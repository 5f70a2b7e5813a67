using CoreWCF;
using CYTEREN.Domain.WCF.Model.Events;

namespace CYTEREN.Domain.WCF.Wcf.Interfaces;

/// <summary>
/// One-way: OnUccEvent returns once the message is sent. A broken channel throws, and UccEventQueue
/// then drops that callback.
/// </summary>
public interface IEventCallback
{
    /// <summary>
    /// All notifications are sent by UCC using this method
    /// </summary>
    /// <param name="uccEvent">The event notification, its type is of UccEventBase or higher types depending on the type of event</param>
    [OperationContract(IsOneWay = true)]
    void OnUccEvent(UccEventBase uccEvent);
}
