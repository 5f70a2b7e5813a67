/*
 * Keeps a local, lock-guarded copy of a Smack XMPP roster: one entry per bare JID, each holding
 * that contact's current presences, plus the list of group names. The Smack listener callbacks do
 * not change this state themselves. Each one enqueues a task on the inherited queue, whose handler
 * awaits it, and the task takes the lock on the dictionary before changing anything. Initialize
 * attaches the listeners to a connection's roster. If that roster is already loaded, Initialize
 * replays the added-entries and loaded events itself. UnInitialize detaches the listeners, clears
 * all state and publishes false; the Get methods return copies built under the same lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using java.util;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.roster;
using org.jxmpp.jid;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Services.Chat.Models;

namespace CYTEREN.Domain.Services.Chat;

using Presence = org.jivesoftware.smack.packet.Presence;

/// <summary>
/// https://issues.igniterealtime.org/plugins/servlet/mobile#issue/SMACK-567 why some methods don't get called
/// </summary>
public class RosterController : AsyncQueue<Func<Task>>, RosterListener, RosterLoadedListener
{
    private readonly NLog.Logger _logger;
    /// <summary>
    /// A concurrent dictionary, but still locked for every multi-step check-then-change. Its
    /// monitor also guards _rosterGroups.
    /// </summary>
    private readonly ConcurrentDictionary<BareJid, RosterEntryWithPresence> _jabberIdToRosterEntry = new ();
    /// <summary>
    /// Has no lock of its own; it is read and written only while the dictionary is locked.
    /// </summary>
    private readonly List<string> _rosterGroups = new();
    /// <summary>
    /// A replay buffer of one, so a late subscriber at once receives the latest loaded state.
    /// </summary>
    private readonly ISubject<bool> _rosterLoaded = new ReplaySubject<bool>(1);

    /// <summary>
    /// Null while not initialized; set by Initialize and cleared in UnInitialize's finally block.
    /// </summary>
    private Roster? _roster;

    internal RosterController(string agentName)
    {
        _logger = NLogConfigurator.GetLogger4CurrentClass(agentName);
        // Starts the inherited queue before Initialize can attach listeners that enqueue work.
        BeginQueueing();
    }

    public IObservable<bool> RosterLoadedChanged => _rosterLoaded.AsObservable();

    protected override async Task HandleQueuedObjectAsync(Func<Task> queuedObject)
    {
        // Each queued item is a factory; awaiting it waits for the Task.Run work it starts.
        await queuedObject();
    }

    public override void Dispose()
    {
        // Detaches from the roster before the base class disposes the queue.
        UnInitialize();
        base.Dispose();
    }

    internal void Initialize(XMPPConnection xmppConnection)
    {
        // Resets any earlier roster first, so a repeated call leaves no listeners on the old
        // roster and publishes false.
        UnInitialize();

        if (xmppConnection == null)
            return;

        try
        {
            _roster = Roster.getInstanceFor(xmppConnection);
            _roster.addRosterListener(this);
            _roster.addRosterLoadedListener(this);

            // If not yet loaded, Smack reports the entries and the load later through the
            // listeners attached above.
            if (!_roster.isLoaded())
                return;

            // The load events already happened before the listeners were attached, so they are
            // replayed: entries first, then groups and the loaded flag. This follows the order
            // described on onRosterLoaded.
            entriesAdded(_roster.getEntries());
            onRosterLoaded(_roster);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    internal void UnInitialize()
    {
        try
        {
            // False is published even when no roster was attached.
            _rosterLoaded.OnNext(false);
            _roster?.removeRosterListener(this);
            _roster?.removeRosterLoadedListener(this);
            _jabberIdToRosterEntry.Clear();
            _rosterGroups.Clear();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
        finally
        {
            // Runs even if detaching throws, so a failed teardown never leaves a stale roster
            // reference.
            _roster = null;
        }
    }

    #region Roster Updates

    /// <summary>
    /// fill the roster; Can't fill the roster in the XMPPConnection ConnectionListener's
    /// AuthFailed(), Authenticated(), authenticated() methods, because then we get an empty roster
    /// Richtige Reihenfolge der Ereignisse
    /// 1. XMPPConnection ConnectListener: connected(XMPPConnection xmppConnection) Dies wird auch bei Wiederaufbau der Verbindung aufgerufen
    /// 2. Roster.rosterLoaded(): welche wiederrum die onRosterLoaded aufruft (mit fixer Reihenfolge)
    /// 3. entriesAdded
    /// 4. onRosterLoaded
    /// </summary>
    /// <param name="roster"></param>
    public void onRosterLoaded(Roster roster)
    {
        // The work runs on a pool thread rather than the Smack listener thread.
        Enqueue(() => Task.Run(() =>
        {
            try
            {
                var rosterGroups = roster.getGroups();

                lock (_jabberIdToRosterEntry)
                {
                    _rosterGroups.Clear();
                    AddRosterGroups(rosterGroups);
                }

                // Published only after the group list is refilled, so a subscriber reacting to
                // true finds the new groups.
                _rosterLoaded.OnNext(true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }));
    }

    /// <summary>
    /// Items may be Jid values, when Smack calls this, or RosterEntry objects, when Initialize
    /// replays getEntries(); both are handled.
    /// </summary>
    public void entriesAdded(Collection? rosterEntries)
    {
        Enqueue(() => Task.Run(() =>
        {

            lock (_jabberIdToRosterEntry)
            {
                var enumerator = rosterEntries?.iterator();

                // A null collection adds nothing.
                if (enumerator == null)
                    return;

                while (enumerator.hasNext())
                {
                    // Each item has its own try, so one bad item doesn't stop the rest of the
                    // batch.
                    try
                    {
                        switch (enumerator.next())
                        {
                            case Jid jid:
                            {
                                // A Jid is resolved to its full entry. If no roster is attached or
                                // the contact is gone, the continue skips to the next item.
                                var roster = _roster?.getEntry(jid.asBareJid());

                                if (roster == null)
                                    continue;

                                AddRosterEntry(roster);
                                break;
                            }
                            case RosterEntry entry:
                                AddRosterEntry(entry);
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
        }));
    }

    /// <summary>
    /// Update a roster entry.
    /// </summary>
    /// <param name="rosterEntries"></param>
    public void entriesUpdated(Collection rosterEntries)
    {
        Enqueue(() => Task.Run(() =>
        {
            lock (_jabberIdToRosterEntry)
            {
                var enumerator = rosterEntries.iterator();

                while (enumerator.hasNext())
                {
                    try
                    {
                        // Only Jid items are handled here; any other item type is skipped.
                        if (enumerator.next() is not Jid jid)
                            continue;

                        var smackRosterEntry = _roster?.getEntry(jid.asBareJid());

                        if (smackRosterEntry == null)
                            continue;

                        // An update only refreshes the display name; known presences stay.
                        UpdateRosterEntry(smackRosterEntry);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
        }));
    }
    
    /// <inheritdoc/>
    [SuppressMessage("ReSharper", "NotNullOrRequiredMemberIsNotInitialized")]
    public void entriesDeleted(Collection rosterEntries)
    {
        Enqueue(() => Task.Run(() =>
        {
            lock (_jabberIdToRosterEntry)
            {
                var enumerator = rosterEntries.iterator();

                while (enumerator.hasNext())
                {
                    try
                    {
                        if (enumerator.next() is not Jid jid)
                            continue;

                        var smackRosterEntry = _roster?.getEntry(jid.asBareJid());

                        // When the roster no longer returns an entry for this JID, the local entry
                        // is removed by the JID directly.
                        if (smackRosterEntry == null)
                        {
                            _jabberIdToRosterEntry.TryRemove(jid.asBareJid(), out _);
                            continue;
                        }

                        RemoveRosterEntry(smackRosterEntry);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
        }));
    }

    /// <summary>
    /// https://xmpp.org/rfcs/rfc3921.html#sub-send Beispiel Anzeige-Präsenz, Statusmeldung,
    /// Zuweisung der Präsenzressource, Zeitstempel
    /// im folgenden Beispiel Verfügbarkeit, Benutzername, Zeitstempel,
    /// </summary>
    /// <param name="presence"></param>
    public void presenceChanged(Presence presence)
    {
        Enqueue(() => Task.Run(() =>
        {
            // Reducing to the bare JID drops the resource, so presences from every resource of a
            // contact go to the same entry.
            var bareJid = presence.getFrom().asBareJid();
            // Presences that can't be converted are dropped. Presences for JIDs not in the map are
            // ignored below, not added.
            if (!RosterPresence.TryConvertPresence(presence, out var rosterPresence))
                return;

            lock (_jabberIdToRosterEntry)
            {
                if (!_jabberIdToRosterEntry.TryGetValue(bareJid, out var rosterEntryWithPresence))
                    return;

                rosterEntryWithPresence.AddOrUpdatePresence(rosterPresence);
            }
        }));
    }

    /// <summary>
    /// Returns a new list, empty when the JID is unknown or an error occurs.
    /// </summary>
    internal List<RosterPresence> GetPresencesForJabberId(BareJid bareJid)
    {
        var rosterPresences = new List<RosterPresence>();

        try
        {
            lock (_jabberIdToRosterEntry)
            {
                // The lock is re-entrant, so taking it again inside GetRosterEntryForJabberId does
                // not block.
                var rosterEntryWithPresence = GetRosterEntryForJabberId(bareJid);
                if (rosterEntryWithPresence != null)
                    rosterPresences.AddRange(rosterEntryWithPresence.GetRosterPresences());
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        return rosterPresences;
    }

    internal RosterEntryWithPresence? GetRosterEntryForJabberId(BareJid bareJid)
    {
        try
        {
            lock (_jabberIdToRosterEntry)
            {
                if (_jabberIdToRosterEntry.TryGetValue(bareJid, out var rosterEntryWithPresence))
                    return rosterEntryWithPresence;
            }
        }
        catch (Exception)
        {
        }

        return null;
    }

    private void AddRosterEntry(RosterEntry rosterEntry)
    {
        lock (_jabberIdToRosterEntry)
        {
            // A known JID only gets its name refreshed and keeps its presences. This makes a
            // second add of the same contact, as from the Initialize replay plus the listener,
            // harmless.
            if (_jabberIdToRosterEntry.ContainsKey(rosterEntry.getJid()))
            {
                UpdateRosterEntry(rosterEntry);
                return;
            }

            var rosterEntryWithPresence = new RosterEntryWithPresence(rosterEntry);
            _jabberIdToRosterEntry[rosterEntryWithPresence.BareJid] = rosterEntryWithPresence;

            // Seeds presences from the roster, so a contact who is already online shows as such
            // before any presence event arrives.
            InitializePresence(rosterEntryWithPresence);
        }
    }

    private void UpdateRosterEntry(RosterEntry rosterEntry)
    {
        lock (_jabberIdToRosterEntry)
        {
            var displayName = rosterEntry.getName();
            var bareJid = rosterEntry.getJid();
            if (!_jabberIdToRosterEntry.TryGetValue(bareJid, out var rosterEntryWithPresence))
                return;

            // An unchanged name writes nothing.
            if (rosterEntryWithPresence.DisplayName == displayName)
                return;

            rosterEntryWithPresence.DisplayName = displayName;
        }
    }

    private void RemoveRosterEntry(RosterEntry rosterEntry)
    {
        lock (_jabberIdToRosterEntry)
        {
            if (!_jabberIdToRosterEntry.TryGetValue(rosterEntry.getJid(), out var rosterEntryWithPresence))
                return;

            // Removes by the stored wrapper's BareJid.
            _jabberIdToRosterEntry.TryRemove(rosterEntryWithPresence.BareJid, out _);
        }
    }

    /// <summary>
    /// Called from AddRosterEntry while the dictionary lock is held.
    /// </summary>
    private void InitializePresence(RosterEntryWithPresence rosterEntryWithPresence)
    {
        // Responds with one presence for each resource that is currently available for this roster item, as necessary. Each resource is
        // associated with and distinguished by the presence "from" address. This can include the bare JID of the entity (used by the entity
        // represented by this roster item to communicate directly with this user) as well as resources advertised by another multi-user client.
        var presences = _roster?.getPresences(rosterEntryWithPresence.BareJid);

        if (presences == null)
            return;

        var enumerator = presences.iterator();
        while (enumerator.hasNext())
        {
            try
            {
                var presence = (Presence)enumerator.next();
                // A null item ends the loop instead of skipping ahead.
                if (presence == null)
                    break;
                if (!RosterPresence.TryConvertPresence(presence, out var rosterPresence))
                    continue;

                rosterEntryWithPresence.AddOrUpdatePresence(rosterPresence);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Only logs; the loaded flag keeps whatever value it had.
    /// </summary>
    public void onRosterLoadingFailed(java.lang.Exception ex)
    {
        _logger.Error(ex);
    }

    #endregion

    #region Roster Groups

    [SuppressMessage("ReSharper", "NotNullOrRequiredMemberIsNotInitialized")]
    private void AddRosterGroups(Collection rosterGroups)
    {
        lock (_jabberIdToRosterEntry)
        {
            var enumerator = rosterGroups?.iterator();

            if (enumerator == null)
                return;

            // Builds a newline-separated list of names for the single log line below.
            var groupsOutput = "\n";
            while (enumerator.hasNext())
            {
                try
                {
                    if (enumerator.next() is not RosterGroup rosterGroup)
                        continue;

                    var rosterGroupName = rosterGroup.getName();

                    groupsOutput += rosterGroupName + "\n";
                    _rosterGroups.Add(rosterGroupName);
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            _logger.Info("Roster groups: " + groupsOutput);
        }
    }

    public List<string> GetRosterGroupNames()
    {
        lock (_jabberIdToRosterEntry)
        {
            // A copy, so callers can enumerate it without holding the lock.
            return new List<string>(_rosterGroups);
        }
    }
    
    #endregion

    public List<ChatParticipant> GetRosterEntries()
    {
        var result = new List<ChatParticipant>();

        lock (_jabberIdToRosterEntry)
        {
            // Snapshots each entry as a ChatParticipant of bare JID and display name; presences
            // are not included.
            foreach (var rosterEntryWithPresence in _jabberIdToRosterEntry.Values)
            {
                result.Add(new ChatParticipant(rosterEntryWithPresence.BareJid, rosterEntryWithPresence.DisplayName));
            }
        }

        return result;
    }
}
