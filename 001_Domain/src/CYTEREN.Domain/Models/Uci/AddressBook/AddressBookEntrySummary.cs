/*
 * Plain data holder for the short form of an address book entry: name parts, display name and
 * phone numbers. InternalNumber and ExternalNumber start as empty strings, but the full
 * constructor stores whatever is passed, null included. CountConfiguredPhoneNumbers and
 * PhoneNumbers are left for callers to set.
 */
using System.Collections.Generic;

namespace CYTEREN.Domain.Models.Uci.AddressBook
{
    public class AddressBookEntrySummary
    {
	    public string Id { get; set; }

	    public string PrimaryPhoneNumber { get; set; }
		
		public string InternalNumber { get; set; } = string.Empty;

        public string ExternalNumber { get; set; } = string.Empty;

        public string DisplayName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Company { get; set; }

        public int CountConfiguredPhoneNumbers { get; set; }

        public List<string> PhoneNumbers { get; set; }


        /// <summary>
        /// This form leaves every string except the two numbers null.
        /// </summary>
        internal AddressBookEntrySummary()
        { }
        
		internal AddressBookEntrySummary(string id, string primaryPhoneNumber, string internalNumber, string externalNumber, string displayName, string firstName, string lastName, string company)
		{
			Id = id;
			PrimaryPhoneNumber = primaryPhoneNumber;
			InternalNumber = internalNumber;
			ExternalNumber = externalNumber;
			DisplayName = displayName;
			FirstName = firstName;
			LastName = lastName;
			Company = company;
		}
	}
}
