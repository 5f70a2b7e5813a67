namespace CYTEREN.Domain.Services.Redirect.Models;

public enum OneHubRedirectType
{
    Cfna,
    Dynamic,
    NoAnswer,
    P2PRedirectFrame,
    RedirectAlways,
    Root,
    Unconditional
}
