using IO.Swagger.Model;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CYTEREN.Domain.Models.Uci.AddressBook
{
    public class AddressBookEntryDetails : INotifyPropertyChanged, IDisposable
    {
        private bool _hasErrors;

        /// <summary>
		/// Id of the address book entry used for direct access to the entry 
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// True if this entry is retrieved from the phone system otherwise false e.g. on local creation as contact. 
		/// </summary>
		public bool IsExistingContact { get; private set; }

		/// <summary>
		/// Jabber (Chat) id of the user if any matching to this addressbook entry in the cyteren 
		/// </summary>
		public string JabberId { get; internal set; }

		/// <summary>
		/// Account if of the user if any matching to this addressbook entry in the cyteren 
		/// </summary>
		public int AccountId { get; internal set; }

		/// <summary>
		/// Returns a name if this address entry
		/// </summary>
        public string Name
        {
	        get
	        {
		        if (!string.IsNullOrEmpty(FirstName))
		        {
			        if (!string.IsNullOrEmpty(LastName))
			        {
				        return $"{FirstName} {LastName}";
			        }

			        if (string.IsNullOrEmpty(LastName))
			        {
				        return FirstName;
			        }
		        }

		        if (string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName))
		        {
			        return LastName;
		        }

		        // Joins both names with one space, e.g. "Anna" and "Berg" give "Anna Berg". With
		        // only one name present, that name is used alone. With neither, a new entry shows
		        // the localized placeholder and any other entry shows an empty string.
		        return IsNew ? LocalizationResource.AddressBookEntryNew : string.Empty;
	        }
        }

		/// <summary>
		/// Full first name / given name to this entity
		/// </summary>
        public string FirstName => Blocks?.FirstOrDefault(block => block.BlockName.Equals("contact"))?.BlockAttributes.FirstOrDefault(attribute => attribute.Name.Equals("firstname"))?.Value;
        /// <summary>
        /// Full last name / family name to this entity
        /// </summary>
        public string LastName => Blocks?.FirstOrDefault(block => block.BlockName.Equals("contact"))?.BlockAttributes.FirstOrDefault(attribute => attribute.Name.Equals("familyname"))?.Value;

		/// <summary>
		/// All blocks of this addresslist entity
		/// </summary>
        public ObservableCollection<AddressBookEntryBlock> Blocks { get; set; }

		/// <summary>
		/// All tags of this addresslist entity
		/// </summary>
        public List<AddressBookTag> Tags { get; set; }

        /// <summary>
		/// A list of all fax numbers of this addressbook entitie are filled on resolving.
		/// </summary>
		public List<string> FaxNumbers { get; } = new List<string>();

		/// <summary>
		/// A list of all phone numbers of this addressbook entitie are filled on resolving.
		/// </summary>
		public List<string> PhoneNumbers { get; } = new List<string>();

		/// <summary>
		/// A list of all email address of this addressbook entitie are filled on resolving.
		/// </summary>
		public List<string> EmailAddresses { get; } = new List<string>();

        /// <summary>
        /// An internal value used mirror telephony number from external source via call or the available default address.
        /// </summary>
        public string DefaultPhoneNumber { get; set;}

        /// <summary>
		/// An internal value used mirror email address for external source via call or the available default address.
		/// </summary>
		public string DefaultEmailAddress { get; set; }

		/// <summary>
		/// True if the user has edit rights for the contact.
		/// </summary>
		public bool Editable { get; set; }

        public bool IsNew { get; set; }

		public bool HasErrors
		{
			get => _hasErrors;
			// Raises PropertyChanged on every assignment, even when the value stays the same.
			set
			{
				_hasErrors = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Starts with an empty JabberId, AccountId 0, edit rights granted and empty block and tag
		/// lists.
		/// </summary>
		internal AddressBookEntryDetails(string contactId, bool isExistingContact)
		{
			Id = contactId;
			IsExistingContact = isExistingContact;
			JabberId = string.Empty;
            AccountId = 0;
			Editable = true;
			Blocks = new ObservableCollection<AddressBookEntryBlock>();
			Tags = new List<AddressBookTag>();
			// Only the collection created here is hooked. If another collection is assigned to
			// Blocks, its block changes do not reach HasErrors.
			Blocks.CollectionChanged += OnBlocksCollectionChanged;
		}

		/// <summary>
		/// Keeps the block subscriptions in step with the collection. Added blocks report error
		/// changes here, and removed blocks stop doing so.
		/// </summary>
		private void OnBlocksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var oldItems = e.OldItems;
			if (oldItems != null)
			{
				foreach (var child in oldItems.OfType<AddressBookEntryBlock>())
				{
					child.AttributeErrorsChanged -= OnAttributeErrorsChanged;
				}
			}

			var newItems = e.NewItems;
			if (newItems != null)
			{
				foreach (var child in newItems.OfType<AddressBookEntryBlock>())
				{
					child.AttributeErrorsChanged += OnAttributeErrorsChanged;
				}
			}

		}

		private void OnAttributeErrorsChanged(object sender, EventArgs e)
		{
			HasErrors = Blocks.Any(block => block.HasErrors);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Unhooks the collection and every current block, so blocks that outlive this entry no
		/// longer call back into it.
		/// </summary>
		public void Dispose()
		{
			Blocks.CollectionChanged -= OnBlocksCollectionChanged;
			foreach (var addressBookEntryBlock in Blocks)
			{
				addressBookEntryBlock.AttributeErrorsChanged -= OnAttributeErrorsChanged;
			}
		}
    }
}
