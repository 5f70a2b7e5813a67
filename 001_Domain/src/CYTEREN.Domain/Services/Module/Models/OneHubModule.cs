/*
 * A module's id, name, active state and visibility, each with a change stream. A setter stores and
 * publishes only a value that differs from the stored one, and each stream replays its last
 * published value to a new subscriber.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Module.Models;

public class OneHubModule
{
    private bool _isActive;
    private string _name;
    private bool _visible;

    /// <summary>
    /// Nothing replays until a first differing value is set; e.g. setting Name to null on a new
    /// module publishes nothing, since the field already holds null.
    /// </summary>
    private readonly ISubject<bool> _isActiveChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<string> _nameChanged = new ReplaySubject<string>(1);
    private readonly ISubject<bool> _visibleChanged = new ReplaySubject<bool>(1);

    public IObservable<bool> IsActiveChanged => _isActiveChanged.AsObservable();
    public IObservable<string> NameChanged => _nameChanged.AsObservable();
    public IObservable<bool> VisibleChanged => _visibleChanged.AsObservable();

    public string Id { get; set; }
    public bool IsActive
    {
        get => _isActive;
        set
        {
            if (Equals(_isActive, value))
            {
                return;
            }

            _isActive = value;
            _isActiveChanged.OnNext(value);
        }
    }

    public string Name
    {
        get => _name;
        set
        {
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
            if (Equals(_visible, value))
            {
                return;
            }

            _visible = value;
            _visibleChanged.OnNext(value);
        }
    }

}
