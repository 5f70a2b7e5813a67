/*
 * Exposes a Unit stream named for the SIP device being registered elsewhere.
 */
using System.Reactive;

namespace CYTEREN.Domain.Services.SipDevice;

public interface IOneHubSipDeviceService
{
    IObservable<Unit> SipDeviceRegisteredElsewhere { get; }
}
