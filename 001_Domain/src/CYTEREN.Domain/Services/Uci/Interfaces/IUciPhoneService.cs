/*
 * Manages the user's phones. It streams phone ids as change sets, reads or sets the primary phone
 * and the display number, lists available display numbers, reads or sets call-waiting indication
 * and exposes the own softphone id. Observables signal a new primary phone id and a softphone
 * registration elsewhere; the latter carries only Unit.
 */
using System;
using System.Reactive;
using DynamicData;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciPhoneService: IEventReceiver
{
    IObservable<bool> IsConnected { get; }

    IObservable<string> PrimaryPhoneChanged { get;  }

    IObservable<Unit> SoftPhoneRegisteredElsewhere { get; }

    IObservable<IChangeSet<string>> ConnectPhoneIds();

    Task<List<string>> GetPhoneInfosAsync();
    Task<string?> GetPrimaryPhoneIdAsync();
    Task SetPrimaryPhoneIdAsync(string phoneId);

    Task<string?> GetDisplayNumberIdAsync();
    Task SetDisplayNumberIdAsync(string displayNumberId);
    Task<List<PhoneNumberInfo>?> GetAvailableDisplayNumbersAsync();

    string? OwnSoftPhoneId { get; }

    Task<bool> GetCallWaitingIndicationAsync();
    Task SetCallWaitingIndicationAsync(bool enable);
}
