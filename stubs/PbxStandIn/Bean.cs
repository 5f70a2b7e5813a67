// Stand-in for the PBX: small builders of the UCI beans that several answers share.
using de.cyteren.integration.uci.java.v30.types;
using java.util;

namespace PbxStandIn
{
    internal static class Bean
    {
        public static Mailbox Mailbox(string id, string name)
        {
            var mailbox = new Mailbox();
            mailbox.setId(id);
            mailbox.setName(name);
            return mailbox;
        }

        /// <summary>A number as the UCI side names it: its id is its digits.</summary>
        public static PhoneNumber PhoneNumber(string number)
        {
            var phoneNumber = new PhoneNumber();
            phoneNumber.setId(number);
            phoneNumber.setNumber(number);
            return phoneNumber;
        }

        public static List List(System.Collections.IEnumerable elements)
        {
            var list = new LinkedList();
            foreach (var element in elements)
            {
                list.add(element);
            }

            return list;
        }
    }
}
