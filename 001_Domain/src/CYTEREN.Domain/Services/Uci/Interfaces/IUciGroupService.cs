/*
 * Offers group settings three ways: a change-set stream, an observable of the whole collection and
 * a cached list. It adds a cached id-to-name lookup that may return null and an async logged-on
 * toggle per group.
 */
using DynamicData;
using CYTEREN.Domain.Models.Uci.Group;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciGroupService : IEventReceiver
{
    IObservable<bool> IsConnected { get; }
    IObservable<IEnumerable<UciGroupSetting>> UciGroupSettingsChanged { get; }
    IObservable<IChangeSet<UciGroupSetting>> Connect();
    List<UciGroupSetting> GetCachedGroupSettings();
    string? GetCachedGroupNameFromId(string groupId);
    Task ToggleLoggedOnAsync(UciGroupSetting uciGroupSetting, bool isLoggedOn);
}
