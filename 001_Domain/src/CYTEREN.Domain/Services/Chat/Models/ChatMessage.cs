/*
 * One chat message between the user's own JID and a peer's JID. It stores the stanza id, text,
 * direction, timestamp and display name. The seen flag can change later through SetSeen, and each
 * real change is pushed to HasSeenChanged. MessageHash is either supplied or derived from the peer
 * JID, stanza id and message text, so identical values give the same hash. Messages sort by
 * timestamp through CompareTo.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using org.jxmpp.jid;
using org.jxmpp.jid.impl;
using CYTEREN.Utils;

namespace CYTEREN.Domain.Services.Chat.Models;

public class ChatMessage : IComparable
{
    /// <summary>
    /// A ReplaySubject of size one replays the last value to late subscribers. The seen value given
    /// to the constructor is never published, only later changes are.
    /// </summary>
    private readonly ISubject<bool> _hasSeenChanged = new ReplaySubject<bool>(1);

    public IObservable<bool> HasSeenChanged => _hasSeenChanged.AsObservable();

    internal ChatMessage(BareJid ownBareJid, BareJid peerBareJid, string stanzaId, string messageText, bool outbound,
        DateTime timestamp, bool seen, string displayName, string hash = null)
    {
        Init(ownBareJid, peerBareJid, stanzaId, messageText, outbound, timestamp, seen, displayName, hash);
    }

    /// <summary>
    /// Converts both JID strings with JidCreate.bareFrom and then runs the BareJid constructor.
    /// </summary>
    internal ChatMessage(string ownBareJid, string peerBareJid, string stanzaId, string messageText, bool outbound,
        DateTime timestamp, bool seen, string displayName, string hash = null)
        : this(JidCreate.bareFrom(ownBareJid), JidCreate.bareFrom(peerBareJid), stanzaId, messageText, outbound,
            timestamp, seen, displayName, hash)
    {
    }

    private void Init(BareJid ownBareJid, BareJid peerBareJid, string stanzaId, string messageText, bool outbound,
        DateTime timestamp, bool seen, string displayName, string hash = null)
    {
        OwnBareJid = ownBareJid;
        PeerBareJid = peerBareJid;
        StanzaId = stanzaId;
        // The text is fixed here, before the hash is computed, so the hash is based on the fixed
        // text.
        MessageText = messageText.FixSmackLineBreak();
        Outbound = outbound;
        Timestamp = timestamp;
        DisplayName = displayName;
        _seen = seen;
        // This must run after PeerBareJid, StanzaId and MessageText are set, because PeerJabberId
        // reads PeerBareJid. A supplied hash is used as is.
        MessageHash = hash ?? (PeerJabberId + StanzaId + MessageText).GetSha512HashStringLower();
    }

    public string OwnJabberId => OwnBareJid.toString();
    public BareJid OwnBareJid { get; private set; }

    public string PeerJabberId => PeerBareJid.toString();
    public BareJid PeerBareJid { get; private set; }
    public string DisplayName { get; private set; }
    public string StanzaId { get; private set; }
    public string MessageText { get; private set; }
    public bool Outbound { get; private set; }
    public DateTime Timestamp { get; private set; }

    /// <summary>
    /// Publishes only on a real change, so setting the same value twice emits nothing.
    /// </summary>
    internal void SetSeen(bool seen)
    {
        if (seen == _seen)
            return;

        _seen = seen;
        _hasSeenChanged.OnNext(seen);
    }

    public bool Seen => _seen;
    private bool _seen;

    public string MessageHash { get; private set; }

    /// <summary>
    /// Orders by Timestamp. A null argument or one that is not a ChatMessage compares as equal and
    /// returns 0.
    /// </summary>
    public int CompareTo(object obj)
    {
        var m = obj as ChatMessage;
        return m != null ? Timestamp.CompareTo(m.Timestamp) : 0;
    }
}
