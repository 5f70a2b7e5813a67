namespace CYTEREN.Domain.Services.Redirect.Models;

public class RedirectsFilter
{
    public OneHubRedirectType? RedirectType { get; set; }
}
