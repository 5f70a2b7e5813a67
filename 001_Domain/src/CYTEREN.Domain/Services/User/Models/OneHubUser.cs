using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Services.Me.Models;

namespace CYTEREN.Domain.Services.User.Models;

public class OneHubUser
{
    private readonly ISubject<List<OneHubPhoneNumber>> _phoneNumbersChanged = new ReplaySubject<List<OneHubPhoneNumber>>(1);
    private readonly ISubject<string> _avatarChanged = new ReplaySubject<string>(1);
    public IObservable<string> AvatarChanged => _avatarChanged.AsObservable();
    public string AvatarHash { get; set; }
    public string EmailAddress { get; set; }
    public string FirstName { get; set; }
    public string Id { get; set; }
    public OneHubPhoneNumber? InternalPhoneNumber { get; set; }
    public string LastName { get; set; }
    public string Name { get; set; }
    public IObservable<List<OneHubPhoneNumber>> PhoneNumbersChanged => _phoneNumbersChanged.AsObservable();
}
