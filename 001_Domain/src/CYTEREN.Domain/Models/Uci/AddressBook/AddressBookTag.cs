/*
 * Serializable value type for an address book tag, identified by id, name and owner and displayed
 * by its alias. Equality and hashing use only Id, Name and Owner, so two tags that differ only in
 * alias compare equal and hash alike. All is a shared sentinel with an empty id, a null name and
 * owner, and a localized alias.
 */
using System;
using CYTEREN.Localization;

namespace CYTEREN.Domain.Models.Uci.AddressBook
{
    [Serializable]
    public struct AddressBookTag
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Owner { get; set; }
        public string Alias { get; set; }

        public static readonly AddressBookTag All = new AddressBookTag { Id = string.Empty, Alias = LocalizationResource.CommonAll };

        public override string ToString()
        {
            return Alias;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed AddressBookTag can match; null and every other type return false.
            if (obj is not AddressBookTag tag)
                return false;

            return this.Id == tag.Id &&
                   this.Name == tag.Name &&
                   this.Owner == tag.Owner;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = this.Id != null ? this.Id.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (this.Name != null ? this.Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Owner != null ? this.Owner.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
