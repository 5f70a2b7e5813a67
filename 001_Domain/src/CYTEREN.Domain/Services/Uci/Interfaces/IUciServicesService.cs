/*
 * Exposes the connected state of the UCI services as an observable bool.
 */
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciServicesService
{
    IObservable<bool> UciServicesConnectedChanged { get; }
}
