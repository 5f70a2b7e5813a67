/*
 * Holds one address book entry as a pair of detail and summary models. First name, family name and
 * company are read out of the details once, at construction. Each lookup takes the first block
 * named "contact", then the first attribute in it with the given name. It yields null when Blocks
 * is null or either match is missing. The copy constructor reuses the source's details and summary
 * references and derives the names again from the details.
 */
using System.Linq;
using System.Windows.Media;

namespace CYTEREN.Domain.Models.Uci.AddressBook
{
    public class AddressBookEntry
    {
		public AddressBookEntryDetails AddressBookEntryDetails { get; }
		public AddressBookEntrySummary AddressBookEntrySummary { get; }
		public string FirstName { get; }
        public string LastName { get; }
        public string Company { get; }
        public string NewContactPhoneNumber { get; }

        /// <summary>
        /// Avatar and TagChanged are the only settable members; the copy constructor carries both
        /// over from the source.
        /// </summary>
        public ImageSource Avatar { get; set; }

        public bool TagChanged { get; set; }
        
		public AddressBookEntry(AddressBookEntry addressBookEntry)
        {
	        AddressBookEntryDetails = addressBookEntry.AddressBookEntryDetails;
	        AddressBookEntrySummary = addressBookEntry.AddressBookEntrySummary;
	        FirstName = GetFirstName(addressBookEntry.AddressBookEntryDetails);
	        LastName = GetFamilyName(addressBookEntry.AddressBookEntryDetails);
	        Company = GetCompany(addressBookEntry.AddressBookEntryDetails);
	        Avatar = addressBookEntry.Avatar;
	        TagChanged = addressBookEntry.TagChanged;
        }
        
        /// <summary>
        /// Leaves AddressBookEntrySummary null; newContactPhoneNumber is stored as given and
        /// defaults to null.
        /// </summary>
        public AddressBookEntry(AddressBookEntryDetails addressBookEntryDetails, string newContactPhoneNumber = null)
		{
			AddressBookEntryDetails = addressBookEntryDetails;
			FirstName = GetFirstName(addressBookEntryDetails);
			LastName = GetFamilyName(addressBookEntryDetails);
			Company = GetCompany(addressBookEntryDetails);
            NewContactPhoneNumber = newContactPhoneNumber;
        }

        public AddressBookEntry(AddressBookEntryDetails addressBookEntryDetails, AddressBookEntrySummary addressBookEntrySummary)
        {
	        AddressBookEntryDetails = addressBookEntryDetails;
			AddressBookEntrySummary = addressBookEntrySummary;
			FirstName = GetFirstName(addressBookEntryDetails);
			LastName = GetFamilyName(addressBookEntryDetails);
			Company = GetCompany(addressBookEntryDetails);
        }

        /// <summary>
        /// string.Equals here is ordinal and case-sensitive, so a block named "Contact" or an
        /// attribute named "FirstName" is not matched and the result is null.
        /// </summary>
        private string GetFirstName(AddressBookEntryDetails addressBookEntryDetails)
        {
	        return addressBookEntryDetails.Blocks?.FirstOrDefault(block => block.BlockName.Equals("contact"))?.BlockAttributes.FirstOrDefault(attribute => attribute.Name.Equals("firstname"))?.Value;
        }
        
        private string GetFamilyName(AddressBookEntryDetails addressBookEntryDetails)
        {
	        return addressBookEntryDetails.Blocks?.FirstOrDefault(block => block.BlockName.Equals("contact"))?.BlockAttributes.FirstOrDefault(attribute => attribute.Name.Equals("familyname"))?.Value;
        }
        
        private string GetCompany(AddressBookEntryDetails addressBookEntryDetails)
        {
	        return addressBookEntryDetails.Blocks?.FirstOrDefault(block => block.BlockName.Equals("contact"))?.BlockAttributes.FirstOrDefault(attribute => attribute.Name.Equals("company"))?.Value;
        }
    }
}
