/*
 * Mailbox id and display name pair that sorts by id, then by name.
 */
namespace CYTEREN.Domain.Models.Uci.Redirect;

using de.cyteren.integration.uci.java.v30.types;

public class UciMailbox : IComparable
{
    public string MailboxId;

    internal UciMailbox(string mailboxId, string mailboxName)
    {
        MailboxId = mailboxId;
        MailboxName = mailboxName;
    }

    /// <summary>
    /// Copy constructor taking both fields from another instance.
    /// </summary>
    public UciMailbox(UciMailbox uciMailbox)
    {
        MailboxId = uciMailbox.MailboxId;
        MailboxName = uciMailbox.MailboxName;
    }

    public string MailboxName { get; }

    public override string ToString()
    {
        // Falls back to the id when no name is set.
        if (string.IsNullOrEmpty(MailboxName))
        {
            return MailboxId;
        }

        return MailboxName;
    }

    /// <summary>
    /// Anything that is not a UciMailbox compares as equal; two mailboxes with the same id are
    /// ordered by name.
    /// </summary>
    public int CompareTo(object? obj)
    {
        if (obj is not UciMailbox otherMailbox)
        {
            return 0;
        }

        var idComparison = MailboxId.CompareTo(otherMailbox.MailboxId);
        if (idComparison != 0)
        {
            return idComparison;
        }

        return MailboxName.CompareTo(otherMailbox.MailboxName);
    }
}
