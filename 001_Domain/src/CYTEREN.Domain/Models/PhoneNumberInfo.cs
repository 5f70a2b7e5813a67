using IO.Swagger.Model;

namespace CYTEREN.Domain.Models
{
    /// <summary>
    /// A phone number of the user that calls can show to the called party (a display number).
    /// </summary>
    public class PhoneNumberInfo
    {
        public string NumberId { get; }

        public string Number { get; }

        public bool IsExternal { get; }

        public bool IsSelected { get; set; }

        internal PhoneNumberInfo(de.cyteren.integration.uci.java.v30.types.PhoneNumber phoneNumber)
        {
            NumberId = phoneNumber.getId();
            Number = phoneNumber.getNumber();
        }

        internal PhoneNumberInfo(PhoneNumberAssignment phoneNumberAssignment, PhoneNumber phoneNumber)
        {
            NumberId = phoneNumberAssignment.PhoneNumberId?.ToString();
            Number = phoneNumber.Number;
            IsExternal = phoneNumber.IsExternal ?? false;
        }
    }
}
