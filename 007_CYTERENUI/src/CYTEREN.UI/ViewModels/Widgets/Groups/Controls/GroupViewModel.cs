/*
 * Wraps one group membership for display and lets the user log on to or off from that group. The
 * proxy's IsLoggedOn and Visible values are copied into observable properties on a scheduler,
 * which is the UI thread unless a scheduler is passed in. CommandToggleGroupLogOn calls the group
 * service with the group id that was captured once in the constructor. Dispose releases both
 * property subscriptions, the command and the proxy.
 */
using System;
using System.Reactive.Disposables;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CYTEREN.Utils.Extensions;
using ReactiveUI.Fody.Helpers;
using NLog;
using SolvaRia.Utils.Utils;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Groups.Controls;

public class GroupViewModel : DisposableReactiveObject
{
    private readonly IOneHubGroupService    _oneHubGroupService;
    private          bool                   _disposed;
    private readonly IDisposable            _isLoggedOnSubscribe;
    private readonly IDisposable            _visibleSubscribe;
    private readonly string                 _groupId;
    private readonly Logger                 _logger = NLogConfigurator.GetLogger4CurrentClass()!;
    [ObservableAsProperty] public bool                   IsLoggedOn { get; }
    [ObservableAsProperty] public bool                   Visible    { get; }
    public OneHubGroupMembershipProxy OneHubGroupMembershipProxy { get; private set; }
    public ReactiveCommand<Unit,Unit> CommandToggleGroupLogOn { get; }

    public GroupViewModel(OneHubGroupMembership oneHubGroupMembership,
                          IOneHubGroupService? oneHubGroupService = null,
                          IScheduler?          scheduler = null)
    {
        // If no service is passed, it is resolved from Splat's global locator. The null-forgiving
        // operator means a missing registration is not detected here.
        _oneHubGroupService = oneHubGroupService ?? Splat.Locator.Current.GetService<IOneHubGroupService>()!;
        _groupId            = oneHubGroupMembership.Id;
        OneHubGroupMembershipProxy = new OneHubGroupMembershipProxy(oneHubGroupMembership);

        // WhenAnyValue follows the path through the proxy, so IsLoggedOn changes whenever the
        // proxy reports a change. ObserveOn makes sure the bound property is raised on the chosen
        // scheduler, so a test can pass its own scheduler.
        _isLoggedOnSubscribe = this.WhenAnyValue(x => x.OneHubGroupMembershipProxy.IsLoggedOn)
                                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                                    .ToPropertyEx(this, x => x.IsLoggedOn);

        _visibleSubscribe = this.WhenAnyValue(x => x.OneHubGroupMembershipProxy.Visible)
                                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                                .ToPropertyEx(this, x => x.Visible);

        CommandToggleGroupLogOn = ReactiveCommand.CreateFromTask(ToggleGroupLogOnAsync);
    }

    private async Task ToggleGroupLogOnAsync()
    {
        // The choice reads IsLoggedOn from the wrapped model, not from the proxy. A logged-on
        // membership is logged off; anything else is logged on. This method does not set
        // IsLoggedOn; it changes only when the proxy reports a new value.
        if (OneHubGroupMembershipProxy.OneHubGroupMembership.IsLoggedOn)
        {
            _logger.Debug($"Log off from group {OneHubGroupMembershipProxy.Name} with ID: {_groupId}");
            await _oneHubGroupService.LogOffAsync(_groupId);
        }
        else
        {
            _logger.Debug($"Log on to group {OneHubGroupMembershipProxy.Name} with ID: {_groupId}");
            await _oneHubGroupService.LogOnAsync(_groupId);
        }
    }

    /// <summary>
    /// The _disposed flag means the resources are released only once. A repeated call still
    /// forwards to the base class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _isLoggedOnSubscribe?.Dispose();
                _visibleSubscribe?.Dispose();
                CommandToggleGroupLogOn?.Dispose();
                OneHubGroupMembershipProxy?.Dispose();
                // The proxy reference is cleared after it is disposed. The null-conditional calls
                // above already allow it to be null.
                OneHubGroupMembershipProxy = null;
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
