/*
 * A group's presence: its id, whether a redirect is on, and its telephony state. Each setter
 * publishes only a value that differs from the stored one, and each stream replays its last value
 * to a new subscriber.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Presence.Models;

public class OneHubGroupPresenceState
{
    private bool _redirectEnabled;
    private OneHubTelephonyState _telephonyState;

    private readonly ISubject<bool> _redirectEnabledChanged = new ReplaySubject<bool>(1);
    /// <summary>
    /// TelephonyState starts at Available, the enum's first value, so setting Available on a new
    /// object publishes nothing; RedirectEnabled likewise for false.
    /// </summary>
    private readonly ISubject<OneHubTelephonyState> _telephonyStateChanged = new ReplaySubject<OneHubTelephonyState>(1);

    public IObservable<bool> RedirectEnabledChanged => _redirectEnabledChanged.AsObservable();
    public IObservable<OneHubTelephonyState> TelephonyStateChanged => _telephonyStateChanged.AsObservable();

    public string Id { get; set; }
    public bool RedirectEnabled
    {
        get => _redirectEnabled;
        set
        {
            if (Equals(_redirectEnabled, value))
            {
                return;
            }

            _redirectEnabled = value;
            _redirectEnabledChanged.OnNext(value);
        }
    }

    public OneHubTelephonyState TelephonyState
    {
        get => _telephonyState;
        set
        {
            if (Equals(_telephonyState, value))
            {
                return;
            }

            _telephonyState = value;
            _telephonyStateChanged.OnNext(value);
        }
    }

}
