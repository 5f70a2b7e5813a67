/*
 * A favourite category whose Name and Position setters publish only real changes, on replay
 * subjects that hand new subscribers the latest value. Nothing is emitted before the first
 * assignment. Setting Favorites raises nothing, so OneHubFavoriteService calls Refresh on the
 * cache after replacing it.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Favorite.Models;

public class OneHubFavoriteGroup
{
    private string _name;
    private int _position;

    private readonly ISubject<string> _nameChanged = new ReplaySubject<string>(1);
    private readonly ISubject<int> _positionChanged = new ReplaySubject<int>(1);

    public IObservable<string> NameChanged => _nameChanged.AsObservable();
    public IObservable<int> PositionChanged => _positionChanged.AsObservable();

    public List<OneHubFavorite> Favorites { get; set; } = new();
    public string Id { get; set; }
    public string Name
    {
        get => _name;
        set
        {
            // Equal values are not re-emitted, so copying unchanged values onto an existing
            // category raises nothing.
            if (Equals(_name, value))
            {
                return;
            }

            _name = value;
            _nameChanged.OnNext(value);
        }
    }

    public int Position
    {
        get => _position;
        set
        {
            if (Equals(_position, value))
            {
                return;
            }

            _position = value;
            _positionChanged.OnNext(value);
        }
    }

}
