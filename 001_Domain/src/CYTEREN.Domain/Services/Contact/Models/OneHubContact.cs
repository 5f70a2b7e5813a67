/*
 * Wraps address book entry details as a contact card of blocks, with its folder taken from the
 * first tag of the details. The public constructor makes new details with a fresh Guid id marked
 * IsNew, and the internal one builds the blocks from existing details. Both go through the private
 * constructor, which fills empty details with the given blocks and forwards their property
 * changes.
 */
using System.ComponentModel;
using CYTEREN.Domain.Models.Uci.AddressBook;

namespace CYTEREN.Domain.Services.Contact.Models;

/// <summary>
/// A contact of the address book with its card (blocks of attributes). <see cref="HasErrors"/> follows the checks of the
/// attribute values while the card is edited; <see cref="Dispose"/> ends that watch.
/// </summary>
public class OneHubContact : INotifyPropertyChanged, IDisposable
{
    public OneHubContact(List<OneHubContactBlock> contactBlocks) : this(new AddressBookEntryDetails(Guid.NewGuid().ToString(), false) { IsNew = true }, contactBlocks)
    {
    }

    internal OneHubContact(AddressBookEntryDetails details) : this(details, details.Blocks.Select(block => new OneHubContactBlock(block)).ToList())
    {
    }

    private OneHubContact(AddressBookEntryDetails details, List<OneHubContactBlock> contactBlocks)
    {
        Details = details;
        ContactBlocks = contactBlocks;
        // Only the first tag becomes the folder; details without tags give null.
        ContactFolder = details.Tags.Count == 0 ? null : OneHubContactFolder.FromTag(details.Tags[0]);

        // New details start with no blocks, so the blocks of the given card are copied in and the
        // details carry the card when they are sent. Details that already have blocks are left
        // alone.
        if (details.Blocks.Count == 0)
        {
            contactBlocks.ForEach(contactBlock => details.Blocks.Add(contactBlock.Block));
        }

        // Re-raised with this contact as the sender, so bindings to HasErrors and the other
        // pass-through properties follow changes to the details.
        Details.PropertyChanged += OnDetailsPropertyChanged;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    internal AddressBookEntryDetails Details { get; }

    public IEnumerable<OneHubContactBlock> ContactBlocks { get; }
    public OneHubContactFolder? ContactFolder { get; set; }
    public string? DefaultEmailAddress => Details.DefaultEmailAddress;
    public string? DefaultPhoneNumber => Details.DefaultPhoneNumber;
    public string DisplayName => Details.Name;
    public string? FirstName => Details.FirstName;
    public bool HasErrors => Details.HasErrors;
    public string? Id => Details.Id;
    public bool IsEditable => Details.Editable;
    public IReadOnlyList<string> PhoneNumbers => Details.PhoneNumbers;
    /// <summary>
    /// An AccountId of 0 gives an empty string instead of "0".
    /// </summary>
    public string UserId => Details.AccountId == 0 ? string.Empty : Details.AccountId.ToString();

    /// <summary>
    /// Unsubscribes first, then disposes the details that all properties read from.
    /// </summary>
    public void Dispose()
    {
        Details.PropertyChanged -= OnDetailsPropertyChanged;
        Details.Dispose();
    }

    private void OnDetailsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }
}
