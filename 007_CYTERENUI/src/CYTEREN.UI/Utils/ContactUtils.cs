/*
 * Writes a display name and a phone number into the attributes of existing contact blocks, in
 * place. Values go only into attributes that already exist; nothing is added. A helper finds the
 * first attribute with the requested display type and reports whether it found one, which lets the
 * phone method try several types in turn.
 */
using System.Collections.Generic;
using System.Linq;
using CYTEREN.Domain.Services.Contact.Models;

namespace CYTEREN.UI.Utils
{
    public static class ContactUtils
    {
        /// <summary>
        /// The first name and the last name are written separately, and each is skipped when it is
        /// empty, so a one-word name leaves the last-name attribute untouched.
        /// </summary>
        public static void AddNameToBlock(List<OneHubContactBlock>? contactBlocks, string name)
        {
            SplitName(name, out var firstName, out var lastName);

            if (!string.IsNullOrEmpty(firstName))
            {
                UpdateContactAttribute(contactBlocks, OneHubContactDisplayType.DisplayTextFirst, firstName);
            }

            if (!string.IsNullOrEmpty(lastName))
            {
                UpdateContactAttribute(contactBlocks, OneHubContactDisplayType.DisplayTextLast, lastName);
            }
        }
        
        /// <summary>
        /// Tries the display types Work, Private, Mobile, then Other, and stops at the first one
        /// present in any block; a contact whose only phone attribute is Mobile gets the number
        /// there.
        /// </summary>
        public static void AddPhoneNumberToBlock(List<OneHubContactBlock>? contactBlocks, string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber)) return;
            
            if (UpdateContactAttribute(contactBlocks, OneHubContactDisplayType.DisplayTextWork, phoneNumber)) return;
            if (UpdateContactAttribute(contactBlocks, OneHubContactDisplayType.DisplayTextPrivate, phoneNumber)) return;
            if (UpdateContactAttribute(contactBlocks, OneHubContactDisplayType.DisplayTextMobile, phoneNumber)) return;
            UpdateContactAttribute(contactBlocks, OneHubContactDisplayType.DisplayTextOther, phoneNumber);
        }
        
        /// <summary>
        /// Walks the attributes of every block with a non-null attribute list, in block order. Only
        /// the first attribute of the requested type is changed. Returns false for a null block
        /// list or when no attribute matches.
        /// </summary>
        private static bool UpdateContactAttribute(List<OneHubContactBlock>? contactBlocks, OneHubContactDisplayType contactDisplayType, string value)
        {
            if (contactBlocks == null) return false;
            
            foreach (var contactAttribute in contactBlocks.Where(contactBlock => contactBlock.ContactAttributes != null).SelectMany(contactBlock => contactBlock.ContactAttributes))
            {
                if (contactAttribute.ContactDisplayType != contactDisplayType) continue;
                
                contactAttribute.Value = value;
                return true;
            }

            return false;
        }
        
        private static void SplitName(string name, out string firstName, out string lastName)
        {
            firstName = string.Empty;
            lastName = string.Empty;
            
            if (string.IsNullOrEmpty(name)) return;
                
            // Splits at the first space only: "Ada van Berg" gives "Ada" and "van Berg". A leading
            // space gives an empty first name, which the caller then skips.
            string[] parts = name.Split(' ', 2);
            if (parts.Length == 0) return;
                
            firstName = parts.GetValue(0) as string;
            if (parts.Length == 2)
            {
                lastName = parts.GetValue(1) as string;
            }
        }
    }
}
