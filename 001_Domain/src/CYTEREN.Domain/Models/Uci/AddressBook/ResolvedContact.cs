/*
 * Contact with name parts, a company, a flag, and lists of email addresses, phone numbers and fax
 * numbers. The lists start empty and can be filled but not replaced from outside. Name builds a
 * display string from whichever parts are present, and HasNumber reports whether any phone number
 * exists.
 */
using System.Collections.Generic;
using System.Linq;
using CYTEREN.Domain.Models.Phone;

namespace CYTEREN.Domain.Models.Uci.AddressBook
{
    public class ResolvedContact
    {
        internal ResolvedContact()
        {
            EMailAddresses = new List<string>();
            PhoneNumbers = new List<UciPhoneNumber>();
            FaxNumbers = new List<UciPhoneNumber>();
        }
        
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public bool IsOutlookContact { get; set; }
        public List<string> EMailAddresses { get; private set; }
        public List<UciPhoneNumber> PhoneNumbers { get; private set; }
        public List<UciPhoneNumber> FaxNumbers { get; private set; }

        /// <summary>
        /// Null and empty count alike. With first name "F", last name "L" and company "C": all
        /// three give "F L (C)", F with C gives "F (C)", L with C gives "L (C)", C alone gives "C",
        /// F alone gives "F", and nothing gives an empty string.
        /// </summary>
        public string Name
        {
            get
            {
                bool firstNameIsEmpty = string.IsNullOrEmpty(FirstName);
                bool lastNameIsEmpty = string.IsNullOrEmpty(LastName);
                bool companyIsEmpty = string.IsNullOrEmpty(Company);

                if (firstNameIsEmpty)
                {
                    if (!lastNameIsEmpty && companyIsEmpty)
                        return LastName;
                    else if (!lastNameIsEmpty & !companyIsEmpty)
                        return LastName + " (" + Company + ")";
                    else if (lastNameIsEmpty && companyIsEmpty)
                        return string.Empty;
                    else if (lastNameIsEmpty)
                        return Company;
                }
                else if (!lastNameIsEmpty && companyIsEmpty)
                    return FirstName + " " + LastName;

                else if (lastNameIsEmpty && companyIsEmpty)
                    return FirstName;
                else if (lastNameIsEmpty)
                    return FirstName + " (" + Company + ")";

                return $"{FirstName} {LastName} ({Company})";
            }
        }

        /// <summary>
        /// Only PhoneNumbers is checked, so fax numbers alone leave this false.
        /// </summary>
        public bool HasNumber => PhoneNumbers.Any();
    }
}
