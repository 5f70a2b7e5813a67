/*
 * Wraps an address book entry block. A missing attribute collection is first replaced by an empty
 * one. The attribute list is a snapshot taken at construction, so attributes added to the block
 * later do not appear in ContactAttributes.
 */
using System.Collections.ObjectModel;
using CYTEREN.Domain.Models.Uci.AddressBook;

namespace CYTEREN.Domain.Services.Contact.Models;

/// <summary>A block of a contact card (e.g. person, communication) with its attributes.</summary>
public class OneHubContactBlock
{
    internal OneHubContactBlock(AddressBookEntryBlock block)
    {
        Block = block;
        block.BlockAttributes ??= new ObservableCollection<AddressBookAttribute>();
        ContactAttributes = block.BlockAttributes.Select(attribute => new OneHubContactAttribute(attribute)).ToList();
    }

    internal AddressBookEntryBlock Block { get; }
    public IEnumerable<OneHubContactAttribute> ContactAttributes { get; }
    public string Name => Block.BlockName;
    public string ResourceKey => Block.BlockResourceKey;
}
