/*
 * Holds one redirect's state for the UI. Enabled, RedirectTarget, Timeout and Visible each publish
 * their changes on a stream backed by a ReplaySubject of size one, so a late subscriber still gets
 * the last value set. Their setters skip values equal to the current one, so the streams carry
 * only real changes. Until a property is first set, its stream emits nothing, even though the
 * field already holds its default (false, null or zero). The other properties are plain and raise
 * no notification.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.Redirect.Models;

public class OneHubRedirect
{
    private bool _enabled;
    private OneHubRedirectTarget _redirectTarget;
    private TimeSpan _timeout;
    private bool _visible;

    /// <summary>
    /// A buffer of one keeps only the latest value for replay; earlier values are dropped.
    /// </summary>
    private readonly ISubject<bool> _enabledChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<OneHubRedirectTarget> _redirectTargetChanged = new ReplaySubject<OneHubRedirectTarget>(1);
    private readonly ISubject<TimeSpan> _timeoutChanged = new ReplaySubject<TimeSpan>(1);
    private readonly ISubject<bool> _visibleChanged = new ReplaySubject<bool>(1);

    public IObservable<bool> EnabledChanged => _enabledChanged.AsObservable();
    public IObservable<OneHubRedirectTarget> RedirectTargetChanged => _redirectTargetChanged.AsObservable();
    public IObservable<TimeSpan> TimeoutChanged => _timeoutChanged.AsObservable();
    public IObservable<bool> VisibleChanged => _visibleChanged.AsObservable();

    public bool Enabled
    {
        get => _enabled;
        set
        {
            if (Equals(_enabled, value))
            {
                return;
            }

            _enabled = value;
            _enabledChanged.OnNext(value);
        }
    }

    public bool IsGroupRedirect { get; set; }
    public OneHubMailbox LastDestinationMailbox { get; set; }
    public string LastDestinationPhoneNumber { get; set; }
    public List<OneHubMailbox> Mailboxes { get; set; }
    public string PhoneNumber { get; set; }
    public string PhoneNumberId { get; set; }
    public string RedirectId { get; set; }
    public OneHubRedirectTarget RedirectTarget
    {
        get => _redirectTarget;
        set
        {
            // OneHubRedirectTarget shows no equality override, so Equals compares references and
            // any new target object counts as a change, even with the same contents.
            if (Equals(_redirectTarget, value))
            {
                return;
            }

            _redirectTarget = value;
            _redirectTargetChanged.OnNext(value);
        }
    }

    public OneHubRedirectType RedirectType { get; set; }
    public TimeSpan Timeout
    {
        get => _timeout;
        set
        {
            if (Equals(_timeout, value))
            {
                return;
            }

            _timeout = value;
            _timeoutChanged.OnNext(value);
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
