/*
 * The blocks of an empty contact card, as GetSchemeAsync builds it.
 */
namespace CYTEREN.Domain.Services.Contact.Models;

public class OneHubContactScheme
{
    public List<OneHubContactBlock> DetailBlocks { get; set; }
}
