// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// The user's contact list, loaded at login (jabber:iq:roster), and the presences of its contacts by their resources.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using java.util;
using org.jivesoftware.smack.packet;
using org.jxmpp.jid;
using org.jxmpp.jid.impl;

namespace org.jivesoftware.smack.roster
{
    public sealed class Roster
    {
        private static readonly XNamespace RosterNamespace = "jabber:iq:roster";

        private readonly XMPPConnection _connection;
        private readonly ListenerList<RosterListener> _rosterListeners = new();
        private readonly ListenerList<RosterLoadedListener> _loadedListeners = new();
        private readonly ConcurrentDictionary<BareJid, ConcurrentDictionary<Jid, Presence>> _presences = new();
        private List<RosterEntry> _entries = new();
        private volatile bool _loaded;

        private Roster(XMPPConnection connection)
        {
            _connection = connection;
            connection.StanzaReceived += (stanza, _) => OnPresence(stanza as Presence);
        }

        public static Roster getInstanceFor(XMPPConnection connection) => connection.GetManager(() => new Roster(connection));

        public bool isLoaded() => _loaded;

        public Collection getEntries() => ToJava(_entries);

        public RosterEntry getEntry(BareJid jid) => _entries.FirstOrDefault(e => e.getJid().Equals(jid));

        public Collection getGroups() => ToJava(_entries.SelectMany(e => e.Groups).Distinct().Select(name => new RosterGroup(name)));

        /// <summary>The available presences of the contact's resources.</summary>
        public List getPresences(BareJid jid) => ToJava(_presences.TryGetValue(jid, out var presences) ? presences.Values : Enumerable.Empty<Presence>());

        public bool addRosterListener(RosterListener listener) => _rosterListeners.Add(listener);

        public bool removeRosterListener(RosterListener listener) => _rosterListeners.Remove(listener);

        public bool addRosterLoadedListener(RosterLoadedListener listener) => _loadedListeners.Add(listener);

        public bool removeRosterLoadedListener(RosterLoadedListener listener) => _loadedListeners.Remove(listener);

        internal void Load()
        {
            try
            {
                var result = _connection.SendIqRequest(new XElement("iq", new XAttribute("type", "get"), new XElement(RosterNamespace + "query")));
                _entries = result.Descendants(RosterNamespace + "item")
                    .Select(item => new RosterEntry(JidCreate.bareFrom((string)item.Attribute("jid")), (string)item.Attribute("name"),
                        item.Elements(RosterNamespace + "group").Select(g => g.Value).ToList()))
                    .ToList();
                _loaded = true;
                var added = ToJava(_entries.Select(e => e.getJid()));
                _rosterListeners.Notify(listener => listener.entriesAdded(added));
                _loadedListeners.Notify(listener => listener.onRosterLoaded(this));
            }
            catch (java.lang.Exception ex)
            {
                _loadedListeners.Notify(listener => listener.onRosterLoadingFailed(ex));
            }
        }

        private void OnPresence(Presence presence)
        {
            var from = presence?.getFrom();
            // Presences from addresses outside the roster are dropped here, so getPresences never
            // sees them. Smack also keeps those presences, in a separate map for non-roster
            // addresses.
            if (from is null || getEntry(from.asBareJid()) is null || presence.getType() == Presence.Type.error)
            {
                return;
            }

            var presences = _presences.GetOrAdd(from.asBareJid(), _ => new ConcurrentDictionary<Jid, Presence>());
            if (presence.getType() == Presence.Type.available)
            {
                presences[from] = presence;
            }
            else
            {
                presences.TryRemove(from, out _);
            }

            _rosterListeners.Notify(listener => listener.presenceChanged(presence));
        }

        private static LinkedList ToJava<T>(IEnumerable<T> items)
        {
            var list = new LinkedList();
            foreach (var item in items)
            {
                list.add(item);
            }

            return list;
        }
    }

    public sealed class RosterEntry
    {
        private readonly BareJid _jid;
        private readonly string _name;

        internal RosterEntry(BareJid jid, string name, IReadOnlyList<string> groups)
        {
            _jid = jid;
            _name = name;
            Groups = groups;
        }

        internal IReadOnlyList<string> Groups { get; }

        public BareJid getJid() => _jid;

        public string getName() => _name;
    }

    public sealed class RosterGroup
    {
        private readonly string _name;

        internal RosterGroup(string name) => _name = name;

        public string getName() => _name;
    }

    /// <summary>
    /// Only entriesAdded and presenceChanged exist here, and the roster is read only once at login
    /// with no roster pushes. Smack's RosterListener also has entriesUpdated and entriesDeleted,
    /// which it calls when the server pushes roster changes.
    /// </summary>
    public interface RosterListener
    {
        void entriesAdded(Collection addresses);

        void presenceChanged(Presence presence);
    }

    public interface RosterLoadedListener
    {
        void onRosterLoaded(Roster roster);

        void onRosterLoadingFailed(java.lang.Exception exception);
    }
}
