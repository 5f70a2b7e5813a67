/*
 * Holds one user's presence, do-not-disturb, telephony and redirect-always state from UCI, with a
 * change stream for each field except the account id. The internal constructor copies a UserState
 * without emitting anything. Update routes every field through setters that log old and new values
 * at trace level and emit only when the value differs. Reset and SetOffline are built on the same
 * setters, so subscribers see their effects as ordinary changes.
 */
namespace CYTEREN.Domain.Models.Uci.UserState;

using System.Reactive.Linq;
using System.Reactive.Subjects;

using NLog;

using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Utils;

using de.cyteren.integration.uci.java.v30.types;

public class UciUserState
{
    /// <summary>
    /// Protected and static, so subclasses share this logger.
    /// </summary>
    protected static readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    /// Each subject replays its latest value, but only values emitted by the setters; construction
    /// alone leaves them empty.
    /// </summary>
    private readonly ISubject<string> _avatarHashChanged = new ReplaySubject<string>(1);
    private readonly ISubject<XmppPresenceState> _chatPresenceChanged = new ReplaySubject<XmppPresenceState>(1);
    private readonly ISubject<string> _chatPresenceMessageChanged = new ReplaySubject<string>(1);
    private readonly ISubject<bool> _doNotDisturbChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<TelephonyUserState> _telephonyStateChanged = new ReplaySubject<TelephonyUserState>(1);
    private readonly ISubject<bool> _redirectAlwaysChanged = new ReplaySubject<bool>(1);

    /// <summary>
    /// Assigns properties directly, so a subscriber sees nothing until a later Update brings a
    /// different value.
    /// </summary>
    internal UciUserState(UserState userState)
    {
        AccountId = userState.getAccountId();
        AvatarHash = userState.getAvatarHash();
        ChatPresence = userState.getChatPresence().ConvertPresence();
        ChatPresenceMessage = userState.getChatPresenceMessage();
        DoNotDisturb = userState.isDoNotDisturbSetting();
        TelephonyState = userState.getTelephonyState().ConvertTelephonyState();
        RedirectAlways = userState.isRedirectAlwaysActive();
    }

    /// <summary>
    /// Offline defaults for a user without UCI data: unavailable presence and telephony, empty
    /// strings and both flags off.
    /// </summary>
    public UciUserState()
    {
        AccountId = 0;
        AvatarHash = string.Empty;
        ChatPresence = XmppPresenceState.Unavailable;
        ChatPresenceMessage = string.Empty;
        DoNotDisturb = false;
        TelephonyState = TelephonyUserState.Unavailable;
        RedirectAlways = false;
    }

    /// <summary>
    /// AccountId, ChatPresenceMessage and RedirectAlways have protected setters, while the other
    /// state properties can be set from outside without emitting a change.
    /// </summary>
    public int AccountId { get; protected set; }

    public string AvatarHash { get; set; }

    public XmppPresenceState ChatPresence { get; set; }

    public string ChatPresenceMessage { get; protected set; }

    public bool DoNotDisturb { get; set; }

    public TelephonyUserState TelephonyState { get; set; }

    public bool RedirectAlways { get; protected set; }

    public IObservable<string> AvatarHashChanged => _avatarHashChanged.AsObservable();
    public IObservable<XmppPresenceState> ChatPresenceChanged => _chatPresenceChanged.AsObservable();
    public IObservable<string> ChatPresenceMessageChanged => _chatPresenceMessageChanged.AsObservable();
    public IObservable<bool> DoNotDisturbChanged => _doNotDisturbChanged.AsObservable();
    public IObservable<TelephonyUserState> TelephonyStateChanged => _telephonyStateChanged.AsObservable();
    public IObservable<bool> RedirectAlwaysChanged => _redirectAlwaysChanged.AsObservable();

    internal void Update(UserState userState)
    {
        // Account id changes are logged but have no change stream.
        SetAccountId(userState.getAccountId());
        SetAvatarHash(userState.getAvatarHash());
        SetChatPresence(userState.getChatPresence().ConvertPresence());
        SetChatPresenceMessage(userState.getChatPresenceMessage());
        SetDoNotDisturb(userState.isDoNotDisturbSetting());
        SetTelephonyState(userState.getTelephonyState().ConvertTelephonyState());
        SetRedirectAlways(userState.isRedirectAlwaysActive());
    }

    internal void Reset()
    {
        // Applies a freshly constructed UserState through Update, so each field takes whatever
        // that object reports and only the fields that differ emit.
        Update(new UserState());
    }

    /// <summary>
    /// Touches only chat presence and telephony state; do-not-disturb, redirect and the presence
    /// message keep their values.
    /// </summary>
    internal void SetOffline()
    {
        SetChatPresence(XmppPresenceState.Unavailable);
        SetTelephonyState(TelephonyUserState.Unavailable);
    }

    private void SetAccountId(int accountId)
    {
        if (accountId == AccountId)
        {
            return;
        }

        // Logged before assignment, so the message's prefix still shows the old account id.
        Logger.Trace($"UserState for account {AccountId}: Account ID changed {AccountId} -> {accountId}");
        AccountId = accountId;
    }

    private void SetAvatarHash(string avatarHash)
    {
        if (avatarHash == AvatarHash)
        {
            return;
        }

        Logger.Trace($"UserState for account {AccountId}: Avatar hash changed {AvatarHash} -> {avatarHash}");
        AvatarHash = avatarHash;
        _avatarHashChanged.OnNext(avatarHash);
    }

    private void SetChatPresence(XmppPresenceState chatPresence)
    {
        // Compares against the current property, which outside code may also have set directly;
        // after such a direct assignment, a matching later update emits nothing.
        if (chatPresence == ChatPresence)
        {
            return;
        }

        Logger.Trace($"UserState for account {AccountId}: Chat presence changed {ChatPresence} -> {chatPresence}");
        ChatPresence = chatPresence;
        _chatPresenceChanged.OnNext(chatPresence);
    }

    private void SetChatPresenceMessage(string chatPresenceMessage)
    {
        if (chatPresenceMessage == ChatPresenceMessage)
        {
            return;
        }

        Logger.Trace(
            $"UserState for account {AccountId}: Chat presence message changed {ChatPresenceMessage} -> {chatPresenceMessage}");
        ChatPresenceMessage = chatPresenceMessage;
        _chatPresenceMessageChanged.OnNext(chatPresenceMessage);
    }

    private void SetDoNotDisturb(bool doNotDisturb)
    {
        if (doNotDisturb == DoNotDisturb)
        {
            return;
        }

        Logger.Trace($"UserState for account {AccountId}: DND changed {DoNotDisturb} -> {doNotDisturb}");
        DoNotDisturb = doNotDisturb;
        _doNotDisturbChanged.OnNext(doNotDisturb);
    }

    private void SetTelephonyState(TelephonyUserState telephonyState)
    {
        if (telephonyState == TelephonyState)
        {
            return;
        }

        Logger.Trace($"UserState for account {AccountId}: Telephony state changed {TelephonyState} -> {telephonyState}");
        TelephonyState = telephonyState;
        _telephonyStateChanged.OnNext(telephonyState);
    }

    private void SetRedirectAlways(bool redirectAlways)
    {
        if (redirectAlways == RedirectAlways)
        {
            return;
        }

        Logger.Trace($"UserState for account {AccountId}: RedirectAlways changed {RedirectAlways} -> {redirectAlways}");
        RedirectAlways = redirectAlways;
        _redirectAlwaysChanged.OnNext(redirectAlways);
    }
}
