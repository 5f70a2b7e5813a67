using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Queue.Models;

public class OneHubQueueAgent
{
    private readonly ISubject<OneHubQueueCall?> _uciQueueCallChanged = new ReplaySubject<OneHubQueueCall?>(1);
    private readonly ISubject<bool> _loggedInChanged = new ReplaySubject<bool>(1);
    public bool IsLoggedOn { get; set; }
    public IObservable<bool> LoggedInChanged => _loggedInChanged.AsObservable();
    public string Name { get; set; }
    public IObservable<OneHubQueueCall?> UciQueueCallChanged => _uciQueueCallChanged.AsObservable();
    public string UserId { get; set; }
}
