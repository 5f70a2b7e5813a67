/*
 * The user's membership in one group, whose logged-on state, name and visibility each announce
 * real changes through observables replaying the latest value.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Group.Models;

public class OneHubGroupMembership
{
    private bool _isLoggedOn;
    private string _name;
    private bool _visible;

    private readonly ISubject<bool> _isLoggedOnChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<string> _nameChanged = new ReplaySubject<string>(1);
    private readonly ISubject<bool> _visibleChanged = new ReplaySubject<bool>(1);

    public IObservable<bool> IsLoggedOnChanged => _isLoggedOnChanged.AsObservable();
    public IObservable<string> NameChanged => _nameChanged.AsObservable();
    public IObservable<bool> VisibleChanged => _visibleChanged.AsObservable();

    public string Id { get; set; }
    public bool IsLoggedOn
    {
        get => _isLoggedOn;
        set
        {
            // Unchanged values raise nothing; a new membership is logged off, so setting false
            // first emits nothing.
            if (Equals(_isLoggedOn, value))
            {
                return;
            }

            _isLoggedOn = value;
            _isLoggedOnChanged.OnNext(value);
        }
    }

    public string Name
    {
        get => _name;
        set
        {
            // Strings compare by value, and a new membership's name is null, so the first non-null
            // name is always emitted.
            if (Equals(_name, value))
            {
                return;
            }

            _name = value;
            _nameChanged.OnNext(value);
        }
    }

    public bool Visible
    {
        get => _visible;
        set
        {
            // Starts false, so the first true is emitted.
            if (Equals(_visible, value))
            {
                return;
            }

            _visible = value;
            _visibleChanged.OnNext(value);
        }
    }

}
