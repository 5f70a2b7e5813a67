/*
 * Mirrors the server's group settings in an observable list and a group id to name map, and lets a
 * caller toggle the logged-on state of a group. On connect the settings are fetched and passed
 * through the same handler as server pushes. That handler updates existing entries by id, adds new
 * ones, removes entries whose ids are gone and then publishes the full list. On disconnect the
 * list is emptied and null is published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using java.util;
using NLog;
using CYTEREN.Domain.Models.Uci.Group;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;

namespace CYTEREN.Domain.Services.Uci;

public class UciGroupService : UciService<UciGroupEvents, UciGroupRequests>, IUciGroupService, UciGroupEvents
{
    private readonly ISourceList<UciGroupSetting> _uciGroupSettings;

    /// <summary>
    /// A ReplaySubject, so a late subscriber also receives every earlier publication, including the
    /// null sent on disconnect.
    /// </summary>
    private readonly ISubject<IEnumerable<UciGroupSetting>> _uciGroupSettingsChanged;

    /// <summary>
    /// Replaced with a freshly built map on each update rather than edited, and its keys mark the
    /// ids of the latest server list.
    /// </summary>
    private Dictionary<string, string> _groupNameDictionary;

    public IObservable<IEnumerable<UciGroupSetting>> UciGroupSettingsChanged =>
        _uciGroupSettingsChanged.AsObservable();

    public UciGroupService(IUciConnectionService? uciConnectionService = null,
        CYTEREN.Domain.Services.Events.Interfaces.IEventService? eventService = null, string? agentName = null) : base(uciConnectionService, eventService, agentName)
    {
        _uciGroupSettings = new SourceList<UciGroupSetting>();
        _uciGroupSettingsChanged = new ReplaySubject<IEnumerable<UciGroupSetting>>();

        _groupNameDictionary = new Dictionary<string, string>();

        // Starte die Queue für Events
        BeginQueueing();
    }

    protected override void OnConnect()
    {
        base.OnConnect();

        Logger.Trace("");

        CacheGroupSettings();
    }

    protected override void OnDisconnect()
    {
        base.OnDisconnect(); // Queue bereinigen

        ClearCache();
    }

    #region IUciGroupService

    public IObservable<IChangeSet<UciGroupSetting>> Connect()
    {
        return _uciGroupSettings.Connect();
    }

    public List<UciGroupSetting> GetCachedGroupSettings()
    {
        return _uciGroupSettings.Items.ToList();
    }

    public string GetCachedGroupNameFromId(string groupId)
    {
        // An unknown id yields an empty string, not null.
        return _groupNameDictionary.TryGetValue(groupId, out var value) ? value : string.Empty;
    }

    public async Task ToggleLoggedOnAsync(UciGroupSetting uciGroupSetting, bool isLoggedOn)
    {
        await Task.Run(() =>
        {
            try
            {
                // The flag is set on the wrapped GroupSetting itself, then the whole setting is
                // sent; failures are only logged.
                var groupSetting = uciGroupSetting.GroupSetting;

                groupSetting.setLoggedOn(isLoggedOn);

                Requests?.setGroupSetting(groupSetting);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        });
    }

    #endregion

    #region Private cache methods

    private void CacheGroupSettings()
    {
        if (!IsPermissionGranted("settings"))
            return;

        if (Requests == null)
            return;

        try
        {
            Logger.Trace("Get group settings");

            var groupSettings = Requests.getGroupSettings();

            // The fetched list is routed through the event entry point, so the initial load is
            // queued like a server push.
            groupSettingsChanged(groupSettings);
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    private void ClearCache()
    {
        Logger.Trace("");

        _uciGroupSettings.Clear();

        // Subscribers must handle null, which marks the cleared state.
        _uciGroupSettingsChanged.OnNext(null);
    }

    #endregion

    #region Event handling

    public void groupSettingsChanged(List lGroupSettings)
    {
        Enqueue(() => OnGroupSettingsChangedAsync(lGroupSettings));
    }

    private async Task OnGroupSettingsChangedAsync(List groupSettings)
    {
        await Task.Run(() =>
        {
            var addedUciGroupSettings = ConvertOrUpdateGroupSettings(groupSettings);

            // Example: cached ids 1 and 2, new list 2 and 3; 2 is updated in place, 3 is added and
            // 1 is removed because the new map lacks it. The query is evaluated lazily inside
            // Edit, and added items are kept because their ids are in the new map.
            var removedUciGroupSettings = _uciGroupSettings.Items.Where(uciGroupSetting =>
                _groupNameDictionary.Keys.All(groupId => !uciGroupSetting.GroupId.Equals(groupId)));

            _uciGroupSettings.Edit(innerList =>
            {
                innerList.AddRange(addedUciGroupSettings);

                innerList.RemoveMany(removedUciGroupSettings);
            });

            _uciGroupSettingsChanged.OnNext(_uciGroupSettings.Items);
        });
    }

    private List<UciGroupSetting> ConvertOrUpdateGroupSettings(List groupSettings)
    {
        var addedUciGroupSettings = new List<UciGroupSetting>();

        var groupNameDictionary = new Dictionary<string, string>();

        for (var i = 0; i < groupSettings.size(); i++)
        {
            var groupSetting = (GroupSetting)groupSettings.get(i);

            // The map is rebuilt from this list alone, so names of removed groups disappear from
            // it.
            groupNameDictionary[groupSetting.getId()] = groupSetting.getName();

            if (!UpdateUciGroupSetting(groupSetting))
                addedUciGroupSettings.Add(new UciGroupSetting(groupSetting));
        }

        _groupNameDictionary = groupNameDictionary;

        return addedUciGroupSettings;
    }

    private bool UpdateUciGroupSetting(GroupSetting groupSetting)
    {
        var groupId = groupSetting.getId();

        // Matches by GroupId, updates the first match in place and returns true; false tells the
        // caller to wrap a new setting.
        foreach (var uciGroupSetting in _uciGroupSettings.Items)
            if (uciGroupSetting.GroupId.Equals(groupId))
            {
                uciGroupSetting.Update(groupSetting);
                return true;
            }

        return false;
    }

    #endregion
}
