namespace CYTEREN.Domain.Services.Fax.Models;

/// <summary>
/// The faxes a fax list shows: the inbox (incoming is its older name), the archive, or the trash (the PBX keeps no
/// trash: it shows the outbox, the faxes sent).
/// </summary>
public enum FaxFolder
{
    Inbox,
    Archive,
    Trash,
    Incoming = Inbox
}
