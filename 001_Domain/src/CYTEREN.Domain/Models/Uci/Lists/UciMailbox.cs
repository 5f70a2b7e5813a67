using System;

namespace CYTEREN.Domain.Models.Uci.Lists
{
    /// <summary>
    /// Representation of a UCI mailbox. 
    /// </summary>
    public class UciMailbox : IComparable
    {
        internal UciMailbox(string mailboxId, string mailboxName)
        {
            MailboxId = mailboxId;
            MailboxName = mailboxName;
        }

        /// <summary>
        /// Copies both fields and throws on a null argument.
        /// </summary>
        public UciMailbox(UciMailbox uccMailbox)
        {
            MailboxId = uccMailbox.MailboxId;
            MailboxName = uccMailbox.MailboxName;
        }

        /// <summary>
        /// ID of the mailbox as defined in the UCI database.
        /// </summary>
        public string MailboxId { get; }

        /// <summary>
        /// Name of the mailbox. If not set, <see cref="MailboxId"/> containes the
        /// mailbox display name.
        /// </summary>
        public string MailboxName { get; }

        public override string ToString()
        {
            // A null or empty name falls back to the ID.
            if (string.IsNullOrEmpty(MailboxName))
            {
                return MailboxId;
            }

            return MailboxName;
        }

        public int CompareTo(object obj)
        {
            // Anything that is not a UciMailbox, null included, ranks equal to this one.
            if (!(obj is UciMailbox c))
            {
                return 0;
            }

            // Sorts by ID, then by name, with ordinal comparison. It is case-sensitive and char by
            // char, so "A10" sorts before "A9".
            int mailboxIdComparisonResult = string.Compare(MailboxId, c.MailboxId, StringComparison.Ordinal);
            if (mailboxIdComparisonResult == 0)
            {
                return string.Compare(MailboxName, c.MailboxName, StringComparison.Ordinal);
            }
            else
            {
                return mailboxIdComparisonResult;
            }
        }
    }
}
