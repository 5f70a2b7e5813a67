using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Me.Models;

namespace CYTEREN.Domain.Services.Common;

/// <summary>
/// A contact of the address book or of Outlook that a search found, with its numbers as the newer layer shows them; made
/// from the search's <see cref="Models.Uci.AddressBook.ResolvedContact"/>, which keeps the kinds of number for the Outlook add-in.
/// </summary>
public class ResolvedContact
{
    internal ResolvedContact(Models.Uci.AddressBook.ResolvedContact resolvedContact)
    {
        Name = resolvedContact.Name;
        IsOutlookContact = resolvedContact.IsOutlookContact;
        EmailAddresses = resolvedContact.EMailAddresses.ToHashSet();
        PhoneNumbers = resolvedContact.PhoneNumbers.Select(ToOneHubPhoneNumber).ToList();
        FaxNumbers = resolvedContact.FaxNumbers.Select(ToOneHubPhoneNumber).ToList();
    }

    public HashSet<string> EmailAddresses { get; }
    public List<OneHubPhoneNumber> FaxNumbers { get; }
    public bool IsOutlookContact { get; }
    public string Name { get; }
    public List<OneHubPhoneNumber> PhoneNumbers { get; }

    private static OneHubPhoneNumber ToOneHubPhoneNumber(UciPhoneNumber phoneNumber) =>
        new(phoneNumber.Number, string.Empty, string.Empty, phoneNumber.Number,
            phoneNumber.NumberType == UciPhoneNumberType.PhoneNumberFax, isInternal: false);
}
