/*
 * An observable view of one audio endpoint, filled by AudioDeviceService and updated with name,
 * friendly name and roles on every reload. Each setter pushes a value only when it is not Equal to
 * the old one. The replay subjects give the latest value to later subscribers, so a view can
 * subscribe at any time.
 */
using NAudio.CoreAudioApi;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Audio.Models;

public class AudioDevice
{
    private string _friendlyName;
    private string _name;
    private IReadOnlyList<Role> _roles;

    /// <summary>
    /// A buffer of one: a late subscriber gets only the current value, and nothing before the first
    /// set.
    /// </summary>
    private readonly ISubject<string> _friendlyNameChanged = new ReplaySubject<string>(1);
    private readonly ISubject<string> _nameChanged = new ReplaySubject<string>(1);
    private readonly ISubject<IReadOnlyList<Role>> _rolesChanged = new ReplaySubject<IReadOnlyList<Role>>(1);

    public IObservable<string> FriendlyNameChanged => _friendlyNameChanged.AsObservable();
    public IObservable<string> NameChanged => _nameChanged.AsObservable();
    public IObservable<IReadOnlyList<Role>> RolesChanged => _rolesChanged.AsObservable();

    public AudioMeterInformation AudioMeterInformation { get; set; }
    public NAudio.CoreAudioApi.DataFlow DataFlow { get; set; }
    public string FriendlyName
    {
        get => _friendlyName;
        set
        {
            if (Equals(_friendlyName, value))
            {
                return;
            }

            _friendlyName = value;
            _friendlyNameChanged.OnNext(value);
        }
    }

    public string MmDeviceId { get; set; }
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

    public IReadOnlyList<Role> Roles
    {
        get => _roles;
        set
        {
            // Equals on lists compares references, so each new list from a reload counts as a
            // change even when the roles are the same.
            if (Equals(_roles, value))
            {
                return;
            }

            _roles = value;
            _rolesChanged.OnNext(value);
        }
    }

}
