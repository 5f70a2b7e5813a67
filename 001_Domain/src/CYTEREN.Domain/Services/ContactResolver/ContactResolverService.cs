/*
 * Resolves a phone number to a contact name by comparing digits only. It searches the address book
 * with the raw number and takes the first contact that has a phone number with the same digits.
 * Every result is cached by digits, an empty name included, until a contact is added and
 * ContactsUpdated clears the cache.
 */
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Linq;
using CYTEREN.Domain.Services.Contact;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.ContactResolver;

/// <summary>Resolves a phone number to the name of the address book contact that has it; remembers what it resolved until the contacts change.</summary>
public class ContactResolverService : IContactResolverService
{
    /// <summary>
    /// Only this many search hits are compared, so a matching contact beyond them is not found.
    /// </summary>
    private const int PageSize = 10;

    /// <summary>
    /// Keyed by the digit string; empty names are stored too, so an unknown number is not searched
    /// again until the cache is cleared.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _resolvedNames = new();
    private readonly Lazy<IObservable<Unit>> _contactsUpdated;
    private IRestContactsService? _restContactsService;

    public ContactResolverService(IRestContactsService? restContactsService = null, IOneHubContactService? oneHubContactService = null)
    {
        _restContactsService = restContactsService;
        // The contact service is resolved only when ContactsUpdated is first read. Publish and
        // RefCount share one subscription, so the cache is cleared only while something
        // subscribes.
        _contactsUpdated = new Lazy<IObservable<Unit>>(() => oneHubContactService.EnsureService().ContactAdded
            .Do(_ => _resolvedNames.Clear())
            .Select(_ => Unit.Default)
            .Publish()
            .RefCount());
    }

    public IObservable<Unit> ContactsUpdated => _contactsUpdated.Value;

    public async Task<string> ResolveNumberToNameAsync(string number)
    {
        // For example, "+1 (555) 010" becomes "1555010"; input with no digits returns an empty
        // name without a search.
        var digits = Digits(number);
        if (digits.Length == 0)
        {
            return string.Empty;
        }

        if (_resolvedNames.TryGetValue(digits, out var name))
        {
            return name;
        }

        _restContactsService = _restContactsService.EnsureService();
        var contacts = await _restContactsService.SearchAddressBookEntriesWithDetailsAsync(number, 0, PageSize);
        name = contacts?.FirstOrDefault(contact => contact.PhoneNumbers.Any(phoneNumber => Digits(phoneNumber.Number) == digits))?.Name ?? string.Empty;
        // Stored even when empty; concurrent calls for the same digits may each search, and the
        // last write wins.
        return _resolvedNames[digits] = name;
    }

    private static string Digits(string? number) => new((number ?? string.Empty).Where(char.IsDigit).ToArray());
}
