/*
 * Keeps the user's group memberships in a keyed cache filled from the UCI group service's change
 * stream, each membership following its setting's name and logged-on changes. The UCI service and
 * the population start on first use; name lookup, search and log-on calls read the UCI service's
 * cached group settings directly.
 */
using System.Reactive.Linq;
using CYTEREN.Domain.Models.Uci.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using DynamicData;

namespace CYTEREN.Domain.Services.Group;

/// <summary>The user's group memberships, kept by the UCI group settings; logging on and off sets the group setting.</summary>
public class OneHubGroupService : IOneHubGroupService
{
    private readonly Lazy<IUciGroupService> _uciGroupService;
    private readonly ISourceCache<OneHubGroupMembership, string> _memberships = new SourceCache<OneHubGroupMembership, string>(membership => membership.Id);
    /// <summary>
    /// Lazy so the UCI stream is subscribed once, on the first Connect, and that subscription lasts
    /// as long as the service.
    /// </summary>
    private readonly Lazy<IDisposable> _membershipsPopulation;

    public OneHubGroupService(IUciGroupService? uciGroupService = null)
    {
        _uciGroupService = new Lazy<IUciGroupService>(() => uciGroupService.EnsureService());
        _membershipsPopulation = new Lazy<IDisposable>(() => _uciGroupService.Value.Connect()
            .Transform(ToMembership)
            .AddKey(membership => membership.Id)
            .PopulateInto(_memberships));
    }

    /// <summary>
    /// Emits the whole membership set as a collection after each change; each read of this property
    /// builds a new pipeline over Connect.
    /// </summary>
    public IObservable<IEnumerable<OneHubGroupMembership>> GroupMembershipsChanged =>
        Connect().ToCollection().Select(memberships => (IEnumerable<OneHubGroupMembership>)memberships);

    public IObservable<IChangeSet<OneHubGroupMembership, string>> Connect()
    {
        _ = _membershipsPopulation.Value;
        return _memberships.Connect();
    }

    public Task<string> GetGroupNameAsync(string groupId) => Task.FromResult(_uciGroupService.Value.GetCachedGroupNameFromId(groupId) ?? string.Empty);

    public Task LogOffAsync(string groupId) => SetLoggedOnAsync(groupId, false);

    public Task LogOnAsync(string groupId) => SetLoggedOnAsync(groupId, true);

    public Task<List<OneHubGroup>> SearchGroupsAsync(string searchTerm, params OneHubGroupSearchType[] groupSearchTypes)
    {
        // A setting is returned when any given search type matches, so calling with no search
        // types returns an empty list.
        var groups = _uciGroupService.Value.GetCachedGroupSettings()
            .Where(setting => groupSearchTypes.Any(searchType => Matches(setting, searchTerm, searchType)))
            .Select(ToGroup)
            .ToList();
        return Task.FromResult(groups);
    }

    private async Task SetLoggedOnAsync(string groupId, bool isLoggedOn)
    {
        // Needs a cached setting for the group, otherwise KeyNotFoundException is thrown before
        // anything is sent.
        var groupSetting = _uciGroupService.Value.GetCachedGroupSettings().FirstOrDefault(setting => setting.GroupId == groupId)
                           ?? throw new KeyNotFoundException($"No membership in group {groupId}");
        await _uciGroupService.Value.ToggleLoggedOnAsync(groupSetting, isLoggedOn);
    }

    private static bool Matches(UciGroupSetting setting, string searchTerm, OneHubGroupSearchType searchType) => searchType switch
    {
        OneHubGroupSearchType.Code => setting.GroupId == searchTerm || setting.PhoneNumbers.Contains(searchTerm),
        _ => setting.Name?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false
    };

    private static OneHubGroup ToGroup(UciGroupSetting setting)
    {
        // Every number is built from itself alone, marked internal and not fax; the first becomes
        // the internal number, null when there are none.
        var phoneNumbers = setting.PhoneNumbers.Select(number => new OneHubPhoneNumber(number, string.Empty, string.Empty, number, isFax: false, isInternal: true)).ToList();
        return new OneHubGroup { Id = setting.GroupId, Name = setting.Name, PhoneNumbers = phoneNumbers, InternalPhoneNumber = phoneNumbers.FirstOrDefault() };
    }

    private static OneHubGroupMembership ToMembership(UciGroupSetting setting)
    {
        var membership = new OneHubGroupMembership { Id = setting.GroupId, Visible = true };
        // Later name and log-on changes of the setting flow into the membership; the assignments
        // below then set current values, raising nothing if a subscription already delivered them.
        setting.NameChanged.Subscribe(name => membership.Name = name);
        setting.IsLoggedOnChanged.Subscribe(isLoggedOn => membership.IsLoggedOn = isLoggedOn);
        membership.Name = setting.Name;
        membership.IsLoggedOn = setting.IsLoggedOn;
        return membership;
    }
}
