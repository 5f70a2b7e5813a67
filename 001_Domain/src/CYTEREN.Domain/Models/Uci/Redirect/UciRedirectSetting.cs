/*
 * Wraps one UCI redirect setting. Its fixed identity fields and the available mailboxes are read
 * once at construction, while the editable destination, timeout and enabled flag come through
 * Update, which publishes each changed value on a replaying stream. The wrapped RedirectSetting is
 * kept and mutated in place by the GetRedirectSetting overloads, which return that same instance.
 * The last destination mailbox is looked up by id, so it is always one of the instances in the
 * sorted list or null.
 */
namespace CYTEREN.Domain.Models.Uci.Redirect;

using System.Reactive.Linq;
using System.Reactive.Subjects;

using NLog;

using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Utils;

using de.cyteren.integration.uci.java.v30.types;

public class UciRedirectSetting
{
    /// <summary>
    /// Offered timeout values as strings; nothing in this class checks Timeout against them.
    /// </summary>
    public static readonly string[] TimeoutChoices = { "5", "10", "15", "20", "25", "30", "45", "60", "90", "120" };

    private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    /// Update reads from its argument and leaves this instance untouched; only the
    /// GetRedirectSetting overloads write to it.
    /// </summary>
    private readonly RedirectSetting _redirectSetting;
    private readonly ISubject<string> _destinationChanged;
    private readonly ISubject<UciRedirectSettingDestinationType> _destinationTypeChanged;
    private readonly ISubject<string> _lastDestinationNumberChanged;
    private readonly ISubject<UciMailbox> _lastDestinationMailboxChanged;
    private readonly ISubject<int> _timeoutChanged;
    private readonly ISubject<bool> _isEnabledChanged;

    private readonly List<UciMailbox> _mailboxes;

    internal UciRedirectSetting(RedirectSetting redirectSetting)
    {
        _redirectSetting = redirectSetting;
        _destinationChanged = new ReplaySubject<string>(1);
        _destinationTypeChanged = new ReplaySubject<UciRedirectSettingDestinationType>(1);
        _lastDestinationNumberChanged = new ReplaySubject<string>(1);
        _lastDestinationMailboxChanged = new ReplaySubject<UciMailbox>(1);
        _timeoutChanged = new ReplaySubject<int>(1);
        _isEnabledChanged = new ReplaySubject<bool>(1);

        CalledNumber = redirectSetting.getCalledNumber();
        CalledNumberId = redirectSetting.getCalledNumberId();
        GroupId = redirectSetting.getGroupId();
        // Ordinal mapping with no fallback, so a failure here throws out of the constructor.
        UciRedirectType = (UciRedirectSettingType)redirectSetting.getType().ordinal();
        IsGroupRedirect = redirectSetting.isGroupRedirect();

        _mailboxes = new List<UciMailbox>();
        var mailboxes = redirectSetting.getMailboxes();
        // A null mailbox list leaves the setting with no mailboxes, and null elements are skipped.
        if (mailboxes != null)
        {
            for (var i = 0; i < mailboxes.size(); i++)
            {
                var mbx = (Mailbox) mailboxes.get(i);
                if (mbx == null)
                {
                    continue;
                }

                _mailboxes.Add(new UciMailbox(mbx.getId(), mbx.getName()));
            }
        }

        // Sorts with UciMailbox.CompareTo, by id and then by name.
        _mailboxes.Sort();

        // Runs last so that the mailbox list exists for the last-destination lookup; values equal
        // to the property defaults, such as a zero timeout or a disabled flag, are not emitted.
        Update(redirectSetting);
    }

    public IObservable<string> DestinationChanged => _destinationChanged.AsObservable();
    public IObservable<UciRedirectSettingDestinationType> DestinationTypeChanged => _destinationTypeChanged.AsObservable();
    public IObservable<string> LastDestinationNumberChanged => _lastDestinationNumberChanged.AsObservable();
    public IObservable<UciMailbox> LastDestinationMailboxChanged => _lastDestinationMailboxChanged.AsObservable();
    public IObservable<int> TimeoutChanged => _timeoutChanged.AsObservable();
    public IObservable<bool> IsEnabledChanged => _isEnabledChanged.AsObservable();

    public string CalledNumber { get; set; }
    public string CalledNumberId { get; set; }
    public string GroupId { get; set; }
    public UciRedirectSettingType UciRedirectType { get; set; }
    public bool IsGroupRedirect { get; set; }
    /// <summary>
    /// Returns a new copy on each read, so callers cannot change the internal list.
    /// </summary>
    public List<UciMailbox> Mailboxes => new(_mailboxes);

    public string Destination { get; set; }
    public UciRedirectSettingDestinationType DestinationType { get; set; }
    public UciMailbox LastDestinationMailbox { get; set; }
    public string LastDestinationNumber { get; set; }
    public int Timeout { get; set; }
    public bool IsEnabled { get; set; }

    internal void Update(RedirectSetting redirectSetting)
    {
        try
        {
            SetDestination(redirectSetting.getDestination());
            SetDestinationType((UciRedirectSettingDestinationType)redirectSetting.getDestinationType().ordinal());
            SetLastDestinationNumber(redirectSetting.getLastDestinationNumber());
            // SingleOrDefault yields null when no mailbox has the id and throws when two share it;
            // that exception is logged and skips the timeout and enabled updates.
            SetLastDestinationMailbox(_mailboxes.SingleOrDefault(mailbox => mailbox.MailboxId == redirectSetting.getLastDestinationMailbox()));
            SetTimeout(redirectSetting.getTimeout());
            SetIsEnabled(redirectSetting.isEnabled());
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Only the enabled flag is written; the returned object is the wrapped instance itself, so it
    /// also carries every earlier change.
    /// </summary>
    internal RedirectSetting GetRedirectSetting(bool toggleEnabled)
    {
        try
        {
            _redirectSetting.setEnabled(toggleEnabled);
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }

        return _redirectSetting;
    }

    internal RedirectSetting GetRedirectSetting(
        string destination,
        UciRedirectSettingDestinationType destinationType,
        string lastDestinationNumber,
        UciMailbox lastDestinationMailbox,
        int timeout,
        bool toggleEnabled)
    {
        try
        {
            _redirectSetting.setDestination(destination);
            _redirectSetting.setDestinationType(destinationType.ConvertUciRedirectSettingDestinationType());
            _redirectSetting.setLastDestinationNumber(lastDestinationNumber);
            // A null mailbox is written as an empty id.
            _redirectSetting.setLastDestinationMailbox(lastDestinationMailbox?.MailboxId ?? string.Empty);
            _redirectSetting.setTimeout(timeout);
            _redirectSetting.setEnabled(toggleEnabled);
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }

        return _redirectSetting;
    }

    private void SetDestination(string destination)
    {
        // Each setter follows the same pattern: skip equal values, otherwise store and emit.
        if (destination == Destination)
        {
            return;
        }

        Destination = destination;
        _destinationChanged.OnNext(destination);
    }

    private void SetDestinationType(UciRedirectSettingDestinationType destinationType)
    {
        if (destinationType == DestinationType)
        {
            return;
        }

        DestinationType = destinationType;
        _destinationTypeChanged.OnNext(destinationType);
    }

    private void SetLastDestinationNumber(string lastDestinationNumber)
    {
        if (lastDestinationNumber == LastDestinationNumber)
        {
            return;
        }

        LastDestinationNumber = lastDestinationNumber;
        _lastDestinationNumberChanged.OnNext(lastDestinationNumber);
    }

    private void SetLastDestinationMailbox(UciMailbox lastDestinationMailbox)
    {
        // Compares references; lookups return instances from the same list, so an unchanged
        // mailbox id yields the same instance and emits nothing.
        if (lastDestinationMailbox == LastDestinationMailbox)
        {
            return;
        }

        LastDestinationMailbox = lastDestinationMailbox;
        _lastDestinationMailboxChanged.OnNext(lastDestinationMailbox);
    }

    private void SetTimeout(int timeout)
    {
        if (timeout == Timeout)
        {
            return;
        }

        Timeout = timeout;
        _timeoutChanged.OnNext(timeout);
    }

    private void SetIsEnabled(bool isEnabled)
    {
        if (isEnabled == IsEnabled)
        {
            return;
        }

        IsEnabled = isEnabled;
        _isEnabledChanged.OnNext(isEnabled);
    }
}
