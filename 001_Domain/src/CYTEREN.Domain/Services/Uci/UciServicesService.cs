/*
 * Merges the connection state of fifteen UCI feature services into one observable flag that is
 * true only while all of them report connected. Each service is taken from the constructor or, if
 * none was passed, from the Splat locator. Each service's IsConnected comes from its UciService
 * base, which replays its latest value, so late subscriptions still see the current state.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using CYTEREN.Domain.Services.Uci.Interfaces;
using Splat;

namespace CYTEREN.Domain.Services.Uci;

public class UciServicesService : IUciServicesService
{
    public IObservable<bool> UciServicesConnectedChanged { get; }

    /// <summary>
    /// Every service parameter is optional. A null argument is filled from the Splat locator, so
    /// callers can inject some services and let the rest resolve.
    /// </summary>
    public UciServicesService(
        IUciAccountService uciAccountService = null!,
        IUciCallCompletionBusySubscriberService uciCallCompletionBusySubscriberService = null!,
        IUciCallListService uciCallListService = null!,
        IUciCallService uciCallService = null!,
        IUciConferenceService uciConferenceService = null!,
        IUciFaxListService uciFaxListService = null!,
        IUciFaxService uciFaxService = null!,
        IUciGroupService uciGroupService = null!,
        IUciModuleService uciModuleService = null!,
        IUciMonitorListService uciMonitorListService = null!,
        IUciPhoneService uciPhoneService = null!,
        IUciQueueService uciQueueService = null!,
        IUciRedirectService uciRedirectService = null!,
        IUciUserStateService uciUserStateService = null!,
        IUciVoicemailListService uciVoicemailListService = null!)
    {
        // A service the locator cannot resolve stays null, and reading its IsConnected below would
        // then throw.
        uciAccountService ??= Splat.Locator.Current.GetService<IUciAccountService>();
        uciCallCompletionBusySubscriberService ??= Splat.Locator.Current.GetService<IUciCallCompletionBusySubscriberService>();
        uciCallListService ??= Splat.Locator.Current.GetService<IUciCallListService>();
        uciCallService ??= Splat.Locator.Current.GetService<IUciCallService>();
        uciConferenceService ??= Splat.Locator.Current.GetService<IUciConferenceService>();
        uciFaxListService ??= Splat.Locator.Current.GetService<IUciFaxListService>();
        uciQueueService ??= Splat.Locator.Current.GetService<IUciQueueService>();
        uciFaxService ??= Splat.Locator.Current.GetService<IUciFaxService>();
        uciGroupService ??= Splat.Locator.Current.GetService<IUciGroupService>();
        uciModuleService ??= Splat.Locator.Current.GetService<IUciModuleService>();
        uciMonitorListService ??= Splat.Locator.Current.GetService<IUciMonitorListService>();
        uciPhoneService ??= Splat.Locator.Current.GetService<IUciPhoneService>();
        uciRedirectService ??= Splat.Locator.Current.GetService<IUciRedirectService>();
        uciUserStateService ??= Splat.Locator.Current.GetService<IUciUserStateService>();
        uciVoicemailListService ??= Splat.Locator.Current.GetService<IUciVoicemailListService>();

        // CombineLatest emits nothing until each of the fifteen sources has produced at least one
        // value. After that it emits the latest values from all of them whenever any one changes.
        UciServicesConnectedChanged = Observable.CombineLatest(uciAccountService.IsConnected,
                                                                        uciCallCompletionBusySubscriberService.IsConnected,
                                                                        uciCallListService.IsConnected,
                                                                        uciCallService.IsConnected,
                                                                        uciConferenceService.IsConnected,
                                                                        uciFaxListService.IsConnected,
                                                                        uciFaxService.IsConnected,
                                                                        uciGroupService.IsConnected,
                                                                        uciModuleService.IsConnected,
                                                                        uciMonitorListService.IsConnected,
                                                                        uciPhoneService.IsConnected,
                                                                        uciQueueService.IsConnected,
                                                                        uciRedirectService.IsConnected,
                                                                        uciUserStateService.IsConnected,
                                                                        uciVoicemailListService.IsConnected)
                                                 .Select(uciServicesConnected => uciServicesConnected.All(uciServiceConnected => uciServiceConnected))
                                                 .DistinctUntilChanged();
    }
}
