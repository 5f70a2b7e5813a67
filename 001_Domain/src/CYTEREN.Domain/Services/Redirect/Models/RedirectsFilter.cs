/*
 * Immutable filter that carries only a redirect type to select by.
 */
namespace CYTEREN.Domain.Services.Redirect.Models;

public class RedirectsFilter
{
    public RedirectsFilter(OneHubRedirectType redirectType)
    {
        RedirectType = redirectType;
    }

    public OneHubRedirectType RedirectType { get; }
}
