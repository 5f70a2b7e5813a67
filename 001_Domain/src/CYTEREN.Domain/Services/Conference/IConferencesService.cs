/*
 * Loads the own conferences into a keyed cache; Connect streams its changes.
 */
using CYTEREN.Domain.Services.Conference.Models;
using DynamicData;

namespace CYTEREN.Domain.Services.Conference;

public interface IConferencesService
{
    IObservable<IChangeSet<OneHubConference, string>> Connect();
    Task LoadAsync();
}
