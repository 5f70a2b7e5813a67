/*
 * A contact folder with its id, display name and whether the user prefers it; IsPreferred
 * publishes only a differing value and replays the last, so a folder created not preferred
 * publishes nothing until it becomes preferred.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Outlook.Models;

public class ContactFolderEx
{
    private bool _isPreferred;

    private readonly ISubject<bool> _isPreferredChanged = new ReplaySubject<bool>(1);

    public IObservable<bool> IsPreferredChanged => _isPreferredChanged.AsObservable();

    public string DisplayName { get; set; }
    public string Id { get; set; }
    public bool IsPreferred
    {
        get => _isPreferred;
        set
        {
            if (Equals(_isPreferred, value))
            {
                return;
            }

            _isPreferred = value;
            _isPreferredChanged.OnNext(value);
        }
    }

}
