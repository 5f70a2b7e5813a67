/*
 * A server user for the UI. AvatarHash starts empty and publishes only real changes on a
 * ReplaySubject of one, so its stream stays silent until a different hash is set.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Services.Me.Models;

namespace CYTEREN.Domain.Services.User.Models;

public class OneHubUser
{
    private string _avatarHash = string.Empty;
    private List<OneHubPhoneNumber> _phoneNumbers = new();

    private readonly ISubject<List<OneHubPhoneNumber>> _phoneNumbersChanged = new ReplaySubject<List<OneHubPhoneNumber>>(1);
    private readonly ISubject<string> _avatarChanged = new ReplaySubject<string>(1);

    public IObservable<string> AvatarChanged => _avatarChanged.AsObservable();

    public IObservable<List<OneHubPhoneNumber>> PhoneNumbersChanged => _phoneNumbersChanged.AsObservable();

    public string AvatarHash
    {
        get => _avatarHash;
        set
        {
            if (Equals(_avatarHash, value))
            {
                return;
            }

            _avatarHash = value;
            _avatarChanged.OnNext(value);
        }
    }

    public string EmailAddress { get; set; }
    public string FirstName { get; set; }
    public string Id { get; set; }
    public OneHubPhoneNumber? InternalPhoneNumber { get; set; }
    public string LastName { get; set; }
    public string Name { get; set; }

    public List<OneHubPhoneNumber> PhoneNumbers
    {
        get => _phoneNumbers;
        // No equality check here: every set emits, even when the same list is assigned again, and
        // the stream replays the latest list.
        set
        {
            _phoneNumbers = value;
            _phoneNumbersChanged.OnNext(value);
        }
    }
}
