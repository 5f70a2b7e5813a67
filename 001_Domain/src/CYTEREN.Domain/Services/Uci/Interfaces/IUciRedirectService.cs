/*
 * Streams redirect settings as change sets and updates them in two ways. One overload only toggles
 * the enabled state. The other also sets the destination, its type, the last number and mailbox,
 * and a timeout.
 */
using DynamicData;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciRedirectService : IEventReceiver
{
    IObservable<bool> IsConnected { get; }
    IObservable<IChangeSet<UciRedirectSetting>> Connect();
    Task SetRedirectSettingAsync(UciRedirectSetting uciRedirectSetting, bool toggleEnabled);
    Task SetRedirectSettingAsync(UciRedirectSetting uciRedirectSetting, string destination, UciRedirectSettingDestinationType destinationType, string lastDestinationNumber,
        UciMailbox lastDestinationMailbox, int timeout, bool toggleEnabled);
}
