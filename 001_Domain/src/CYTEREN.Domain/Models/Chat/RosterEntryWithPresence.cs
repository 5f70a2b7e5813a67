/*
 * Tracks a roster contact's presence across resources and reduces it to one combined state.
 * RosterPresence.TryConvertPresence accepts only Smack presence types from available up to, but
 * not including, subscribe. It turns each into a RosterPresence with a state, a status message, a
 * clamped priority and a local timestamp. AddOrUpdatePresence stores it per JID, or drops the
 * entry when it becomes unavailable, and then recomputes the Highest properties. Resources whose
 * JID contains /cyteren are preferred over all others, and within each group the choice goes by
 * priority, then by state.
 */
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.roster;
using org.jxmpp.jid;
using CYTEREN.Domain.Models.Events;
using System;
using java.lang;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CYTEREN.Domain.Models.Chat
{   
    public class RosterEntryWithPresence
    {
        /// <summary>
        /// Keyed by the presence's JID, so each sending resource keeps only its latest presence.
        /// </summary>
        private readonly ConcurrentDictionary<Jid, RosterPresence> _presences = new ConcurrentDictionary<Jid, RosterPresence>();

        internal RosterEntryWithPresence(RosterEntry rosterEntry)
        {
            RosterEntry = rosterEntry;
            BareJid = rosterEntry.getJid();
            DisplayName = rosterEntry.getName();
            HighestPresenceState = XmppPresenceState.Unavailable;
            HighestPresenceMessage = string.Empty;
            HighestPresenceTimeStamp = DateTime.MinValue;
            HighestPresence = null;
        }

        internal BareJid BareJid { get; set; }
        internal RosterEntry RosterEntry { get; private set; }        

        internal string DisplayName { get; set; }
        internal XmppPresenceState HighestPresenceState { get; private set; }
        internal string HighestPresenceMessage { get; private set; }
        internal DateTime HighestPresenceTimeStamp { get; private set; }
        internal RosterPresence HighestPresence { get; private set; }        

        internal void AddOrUpdatePresence(RosterPresence presence)
        {
            // Unavailable presences are never stored: they remove the resource's entry. One from
            // an unknown resource returns early without recomputing.
            if (presence.State == XmppPresenceState.Unavailable)
            {
                if (!_presences.ContainsKey(presence.Jid))
                {
                    return;
                }

                _presences.TryRemove(presence.Jid, out _);
            }
            else
            {
                // Indexer assignment adds or replaces, so a newer presence from the same resource
                // overwrites the older one.
                _presences[presence.Jid] = presence;
            }

            UpdateCombinedPresence();
        }

        internal List<RosterPresence> GetRosterPresences()
        {
            return _presences.Values.ToList();
        }

        /// <summary>
        /// Picks one best presence per group. A candidate replaces the current best when its
        /// priority is higher, or when priorities tie and its XmppPresenceState value is greater.
        /// For example, a priority 10 presence beats a priority 5 one whatever their states, while
        /// two at priority 5 are decided by the larger state value.
        /// </summary>
        private void UpdateCombinedPresence()
        {
            RosterPresence bestCyterenPresence = null;
            RosterPresence bestOtherPresence = null;
            foreach (var presence in _presences.Values)
            {
                // Negative-priority resources are skipped entirely, so a contact with only such
                // resources falls to the unavailable branch below.
                if (presence.Priority < 0)
                    continue;

                if (presence.IsCyterenClient)
                {
                    if (bestCyterenPresence == null)
                    {
                        bestCyterenPresence = presence;
                        continue;
                    }

                    if (presence.Priority > bestCyterenPresence.Priority)
                    {
                        bestCyterenPresence = presence;
                        continue;
                    }

                    // Reached only when priorities are equal, since a higher priority was handled
                    // above and a lower one fails this test.
                    if (presence.Priority >= bestCyterenPresence.Priority)
                    {
                        if (presence.State > bestCyterenPresence.State)
                            bestCyterenPresence = presence;
                    }
                }
                else
                {
                    if (bestOtherPresence == null)
                    {
                        bestOtherPresence = presence;
                        continue;
                    }

                    if (presence.Priority > bestOtherPresence.Priority)
                    {
                        bestOtherPresence = presence;
                        continue;
                    }

                    if (presence.Priority >= bestOtherPresence.Priority)
                    {
                        if (presence.State > bestOtherPresence.State)
                            bestOtherPresence = presence;
                    }
                }
            }

            // A /cyteren resource wins over any other resource regardless of priority or state.
            if (bestCyterenPresence != null)
            {
                HighestPresence = bestCyterenPresence;
                HighestPresenceState = bestCyterenPresence.State;
                HighestPresenceMessage = bestCyterenPresence.Message ?? string.Empty;
                HighestPresenceTimeStamp = bestCyterenPresence.Timestamp;
            }
            else if (bestOtherPresence != null)
            {
                HighestPresence = bestOtherPresence;
                HighestPresenceState = bestOtherPresence.State;
                HighestPresenceMessage = bestOtherPresence.Message ?? string.Empty;
                HighestPresenceTimeStamp = bestOtherPresence.Timestamp;
            }
            else
            {
                HighestPresence = null;
                HighestPresenceState = XmppPresenceState.Unavailable;
                HighestPresenceMessage = string.Empty;
                // Records the time of this recomputation, unlike the MinValue set in the
                // constructor.
                HighestPresenceTimeStamp = DateTime.Now;
            }
        }
    }

    public class RosterPresence
    {
        private RosterPresence(Jid jid, XmppPresenceState state, string message, int priority, DateTime timestamp)
        {
            Jid = jid;
            State = state;
            Message = message ?? string.Empty;
            Priority = priority;
            Timestamp = timestamp;
            // Case-insensitive substring test on the whole JID text, so /cyteren anywhere in it,
            // in any letter case, counts.
            IsCyterenClient = jid != null && jid.toString().ToLowerInvariant().Contains("/cyteren");
            // Priority above 127 is capped at 127, and below -128 it is set to 0: 200 gives 127,
            // and -300 gives 0.
            if (Priority < sbyte.MinValue)
                Priority = 0;
            if (Priority > sbyte.MaxValue)
                Priority = sbyte.MaxValue;
        }              
        internal Jid Jid { get; set; }
        internal string Message { get; set; }
        internal XmppPresenceState State { get; set; }
        internal int Priority { get; set; }
        internal DateTime Timestamp { get; private set; }
        internal bool IsCyterenClient { get; private set; }
        public static bool TryConvertPresence(Presence smackPresence, out RosterPresence rosterPresence)
        {
            rosterPresence = null;
            if (smackPresence == null)
            {
                return false;
            }

            var jid = smackPresence.getFrom();
            var smackType = smackPresence.getType();
            var smackMode = smackPresence.getMode();
            var message = smackPresence.getStatus();
            var priority = smackPresence.getPriority();

            //we only process regular availability states
            if (smackType.ordinal() < Presence.Type.available.ordinal())
            {
                return false;
            }
            if (smackType.ordinal() >= Presence.Type.subscribe.ordinal())
            {
                return false;
            }

            // A type that passed the filters but is not available keeps Unavailable, which
            // AddOrUpdatePresence treats as removal.
            var xmppPresenceState = XmppPresenceState.Unavailable;
            if (smackType.ordinal() == Presence.Type.available.ordinal())
            {
                xmppPresenceState = XmppPresenceState.Available;

                // A null mode means plain availability. Chat, away, xa and dnd map to their own
                // states, and any other mode maps to Available.
                if (smackMode != null)
                {
                    var modeCheck = smackMode;

                    if (modeCheck == Presence.Mode.chat)
                        xmppPresenceState = XmppPresenceState.FreeForChat;
                    else if (modeCheck == Presence.Mode.away)
                        xmppPresenceState = XmppPresenceState.Away;
                    else if (modeCheck == Presence.Mode.xa)
                        xmppPresenceState = XmppPresenceState.ExtendedAway;
                    else if (modeCheck == Presence.Mode.dnd)
                        xmppPresenceState = XmppPresenceState.DoNotDisturb;
                    else
                        xmppPresenceState = XmppPresenceState.Available;
                }
            }
            // The timestamp is the local time of conversion, not a time carried in the stanza.
            rosterPresence = new RosterPresence(jid, xmppPresenceState, message, priority, DateTime.Now);
            return true;
        }
    }
}
