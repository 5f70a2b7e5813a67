using System.Reactive;
using System.Reactive.Linq;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.SipDevice;

/// <summary>
/// The soft phone as a device of the user: tells when another client of the user registered it (the UCI phone
/// service, taken from the resolver when the stream is first subscribed).
/// </summary>
public class OneHubSipDeviceService : IOneHubSipDeviceService
{
    private readonly IUciPhoneService? _uciPhoneService;

    public OneHubSipDeviceService(IUciPhoneService? uciPhoneService = null)
    {
        _uciPhoneService = uciPhoneService;
    }

    public IObservable<Unit> SipDeviceRegisteredElsewhere =>
        Observable.Defer(() => _uciPhoneService.EnsureService().SoftPhoneRegisteredElsewhere);
}
