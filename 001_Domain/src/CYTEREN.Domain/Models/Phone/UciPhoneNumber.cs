/*
 * Phone number with an id and a type, given either directly or converted from a UCI
 * UserPhoneNumber. Conversion builds the number text: internal numbers are taken as they are,
 * while other numbers get "+" and the national prefix, then the local prefix, in front. The type
 * is fax, internal or other, and fax takes precedence.
 */
namespace CYTEREN.Domain.Models.Phone
{
    public class UciPhoneNumber
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public UciPhoneNumberType NumberType { get; set; }

        internal UciPhoneNumber()
        {
        }

        public UciPhoneNumber(string number, UciPhoneNumberType numberType)
        {
            Id = 0;
            Number = number;
            NumberType = numberType;
        }

        internal UciPhoneNumber(de.cyteren.integration.uci.java.v30.types.UserPhoneNumber userPhoneNumber)
        {
            Id = userPhoneNumber.getTelephoneNumberId();
            Number = GetNumber(userPhoneNumber);
            NumberType = GetUciPhoneNumberType(userPhoneNumber.isFaxNumber(), userPhoneNumber.isInternalNumber());
        }


        private string GetNumber(de.cyteren.integration.uci.java.v30.types.UserPhoneNumber userPhoneNumber)
        {
            var phoneNumber = userPhoneNumber.getPhoneNumber();
            if (userPhoneNumber.isInternalNumber())
                return phoneNumber;

            // Example: national prefix "12", local prefix "34" and number "5678" give "+12345678".
            // An empty national prefix gives "345678", and a null local prefix adds nothing.
            var nationalPrefix = GetNationalPrefix(userPhoneNumber.getNationalPrefix());
            var localPrefix    = userPhoneNumber.getLocalPrefix();
            return nationalPrefix + localPrefix + phoneNumber;
        }

        private string GetNationalPrefix(string nationalPrefix)
        {
            if (!string.IsNullOrEmpty(nationalPrefix))
                return "+" + nationalPrefix;
            return string.Empty;
        }

        private UciPhoneNumberType GetUciPhoneNumberType(bool isFaxNumber, bool isInternalNumber)
        {
            // Fax is tested first, so a number flagged as both fax and internal becomes
            // PhoneNumberFax, even though GetNumber returned it without prefixes.
            if (isFaxNumber) 
                return UciPhoneNumberType.PhoneNumberFax;
            if (isInternalNumber)
                return UciPhoneNumberType.PhoneNumberInternal;
            return UciPhoneNumberType.PhoneNumberOther;
        }
    }
}
