/*
 * A user's live presence: chat state and message, do-not-disturb, whether a redirect is on, and
 * telephony state, each with a stream. A setter stores and publishes a value only when it differs
 * from the stored one, so the streams carry only changes. Each stream replays its last published
 * value to a subscriber that joins later.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Presence.Models;

public class OneHubUserPresenceState
{
    private OneHubChatState _chatState;
    private string _chatStateMessage;
    private bool _doNotDisturb;
    private bool _redirectEnabled;
    private OneHubTelephonyState _telephonyState;

    /// <summary>
    /// Nothing replays until a first differing value is set. Defaults are ChatState Available,
    /// TelephonyState Available, DoNotDisturb and RedirectEnabled false, and ChatStateMessage null;
    /// e.g. a user first reported available and without do-not-disturb leaves ChatStateChanged and
    /// DoNotDisturbChanged silent until a change arrives.
    /// </summary>
    private readonly ISubject<OneHubChatState> _chatStateChanged = new ReplaySubject<OneHubChatState>(1);
    private readonly ISubject<string> _chatStateMessageChanged = new ReplaySubject<string>(1);
    private readonly ISubject<bool> _doNotDisturbChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<bool> _redirectEnabledChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<OneHubTelephonyState> _telephonyStateChanged = new ReplaySubject<OneHubTelephonyState>(1);

    public IObservable<OneHubChatState> ChatStateChanged => _chatStateChanged.AsObservable();
    public IObservable<string> ChatStateMessageChanged => _chatStateMessageChanged.AsObservable();
    public IObservable<bool> DoNotDisturbChanged => _doNotDisturbChanged.AsObservable();
    public IObservable<bool> RedirectEnabledChanged => _redirectEnabledChanged.AsObservable();
    public IObservable<OneHubTelephonyState> TelephonyStateChanged => _telephonyStateChanged.AsObservable();

    public OneHubChatState ChatState
    {
        get => _chatState;
        set
        {
            if (Equals(_chatState, value))
            {
                return;
            }

            _chatState = value;
            _chatStateChanged.OnNext(value);
        }
    }

    /// <summary>
    /// Equals compares strings by value, so an equal message held in a different string object is
    /// not republished.
    /// </summary>
    public string ChatStateMessage
    {
        get => _chatStateMessage;
        set
        {
            if (Equals(_chatStateMessage, value))
            {
                return;
            }

            _chatStateMessage = value;
            _chatStateMessageChanged.OnNext(value);
        }
    }

    public bool DoNotDisturb
    {
        get => _doNotDisturb;
        set
        {
            if (Equals(_doNotDisturb, value))
            {
                return;
            }

            _doNotDisturb = value;
            _doNotDisturbChanged.OnNext(value);
        }
    }

    /// <summary>
    /// Plain property with no change stream.
    /// </summary>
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
