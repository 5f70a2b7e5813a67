/*
 * Resolves phone numbers to names and signals when contacts change.
 */
using System.Reactive;

namespace CYTEREN.Domain.Services.ContactResolver;

public interface IContactResolverService
{
    IObservable<Unit> ContactsUpdated { get; }
    Task<string> ResolveNumberToNameAsync(string number);
}
