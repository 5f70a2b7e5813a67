/*
 * Read-only user profile assembled from one of three sources: a UCI UserData record, an address
 * book entry or a call list entry. The UCI path converts the Java phone list into UciPhoneNumber
 * objects, splits them into phone and fax lists, and looks up the primary internal number by its
 * id. The other two paths copy strings and wrap numbers as type other or fax. Fields a source does
 * not supply keep their defaults, such as AccountId 0 or null first and last names.
 */
using System.Collections.Generic;
using System.Linq;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Uci.Account
{
    public class UciUserData
    {
        public int AccountId { get; }

        public string JabberId { get; }

        public string Name { get; }

        public string FirstName { get; }

        public string LastName { get; }

        public string Email { get; }

        public string PhoneNumber { get; }

        public List<UciPhoneNumber> PhoneNumbers { get; }

        public List<UciPhoneNumber> FaxNumbers { get; }

        public List<string> EmailAddresses { get; }

        public UciUserData(de.cyteren.integration.uci.java.v30.types.UserData userData)
        {
            AccountId = userData.getAccountId();
            JabberId = userData.getJabberId();

            // Null names become empty strings here, but Name below is built from the raw values.
            FirstName = userData.getFirstName() ?? string.Empty;
            LastName = userData.getLastName() ?? string.Empty;

            var nameParts = new List<string>();
            if (!string.IsNullOrEmpty(userData.getFirstName())) 
                nameParts.Add(userData.getFirstName());

            if (!string.IsNullOrEmpty(userData.getLastName())) 
                nameParts.Add(userData.getLastName());

            // Example: first name "A" and a null last name give "A", and two empty parts give an
            // empty string, so no stray space appears.
            Name = string.Join(' ', nameParts);
            
            Email = userData.getEmail();

            var phoneNumbers = GetNumbers(userData.getPhoneNumbers());
            // PhoneNumbers holds every non-fax number, internal ones included; FaxNumbers holds
            // the rest.
            PhoneNumbers = phoneNumbers?.Where(x => x.NumberType != UciPhoneNumberType.PhoneNumberFax).ToList() ?? new List<UciPhoneNumber>();

            // The lookup runs over all converted numbers, fax numbers included.
            PhoneNumber = GetInternalPhoneNumber(userData.getPrimaryInternalNumberId(), phoneNumbers);
            FaxNumbers = phoneNumbers?.Where(x => x.NumberType == UciPhoneNumberType.PhoneNumberFax).ToList() ?? new List<UciPhoneNumber>();
            // The list holds exactly one element, the primary Email as it was read.
            EmailAddresses = new List<string> { Email };
        }

        public UciUserData(AddressBookEntryDetails addressBookEntryDetails)
        {
            JabberId = addressBookEntryDetails.JabberId;
            Name = addressBookEntryDetails.Name;
            Email = addressBookEntryDetails.DefaultEmailAddress;
            PhoneNumber = addressBookEntryDetails.DefaultPhoneNumber;
            PhoneNumbers = addressBookEntryDetails.PhoneNumbers?.Select(number => new UciPhoneNumber(number, UciPhoneNumberType.PhoneNumberOther)).ToList() ?? new List<UciPhoneNumber>();
            FaxNumbers = addressBookEntryDetails.FaxNumbers?.Select(number => new UciPhoneNumber(number, UciPhoneNumberType.PhoneNumberFax)).ToList() ?? new List<UciPhoneNumber>();
            EmailAddresses = addressBookEntryDetails.EmailAddresses;
        }

        public UciUserData( UciCallListEntry uciCallListEntry)
        {
            // int.Parse throws FormatException for a non-numeric caller account id and
            // ArgumentNullException for null.
            AccountId          = int.Parse(uciCallListEntry.CallerAccountId);
            JabberId           = uciCallListEntry.CallerJabberId;
            Name               = uciCallListEntry.Name;
            PhoneNumber        = uciCallListEntry.PhoneNumber;
            // The single number is wrapped as type other, whatever its content.
            PhoneNumbers       = new List<UciPhoneNumber>{ new(uciCallListEntry.PhoneNumber, UciPhoneNumberType.PhoneNumberOther) };
            FaxNumbers         = new List<UciPhoneNumber>();
            EmailAddresses     = new List<string>();
        }

        /// <summary>
        /// Returns an empty list for a null Java list and skips entries whose phone number is
        /// empty. Each element is cast to UserPhoneNumber, so an element of any other type throws.
        /// </summary>
        private List<UciPhoneNumber> GetNumbers( java.util.List phoneNumbers)
        {
            var numbers = new List<UciPhoneNumber>();
            if (phoneNumbers is null)
                return numbers;

            for (var i = 0; i < phoneNumbers.size(); i++)
            {
                var userPhoneNumber = (de.cyteren.integration.uci.java.v30.types.UserPhoneNumber)phoneNumbers.get(i);
                if (!string.IsNullOrEmpty(userPhoneNumber.getPhoneNumber()))
                    numbers.Add(new UciPhoneNumber(userPhoneNumber));
            }
            return numbers;
        }

        /// <summary>
        /// Example: primary id 7 and numbers with ids 3 and 7 return the text of the number with id
        /// 7. A null id, a null list or no match returns an empty string.
        /// </summary>
        private string GetInternalPhoneNumber(java.lang.Integer internalPhoneNumberId, List<UciPhoneNumber> phoneNumbers)
        {
            var number = string.Empty;
            if (phoneNumbers is null || internalPhoneNumberId is null)
                return number;

            foreach (var phoneNumber in phoneNumbers.Where(phoneNumber => phoneNumber.Id == internalPhoneNumberId.intValue()))
            {
                number = phoneNumber.Number;
                break;
            }
            return number;
        }
    }
}
