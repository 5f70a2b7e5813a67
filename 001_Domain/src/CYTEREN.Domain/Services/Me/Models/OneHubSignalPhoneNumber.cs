/*
 * Describes a number the user can show when calling, with an observable Enabled flag marking the
 * one currently selected.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Me.Models;

public class OneHubSignalPhoneNumber
{
    private bool _enabled;

    private readonly ISubject<bool> _enabledChanged = new ReplaySubject<bool>(1);

    public IObservable<bool> EnabledChanged => _enabledChanged.AsObservable();

    public bool Enabled
    {
        get => _enabled;
        set
        {
            // Emits only on a real change; the replay keeps the latest flag for late subscribers.
            if (Equals(_enabled, value))
            {
                return;
            }

            _enabled = value;
            _enabledChanged.OnNext(value);
        }
    }

    public string GroupId { get; set; }
    public OneHubPhoneNumber PhoneNumber { get; set; }
    public bool Visible { get; set; }
}
