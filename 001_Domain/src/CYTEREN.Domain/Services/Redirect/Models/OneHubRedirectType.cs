namespace CYTEREN.Domain.Services.Redirect.Models;

/// <summary>The kinds of redirect of the PBX; the UI names each by several names.</summary>
public enum OneHubRedirectType
{
    /// <summary>Every call is redirected.</summary>
    Unconditional,
    RedirectAlways = Unconditional,
    Root = Unconditional,
    P2PRedirectFrame = Unconditional,

    /// <summary>Calls are redirected while the line is busy.</summary>
    Dynamic,

    /// <summary>Calls are redirected when nobody answers within the timeout.</summary>
    NoAnswer,
    Cfna = NoAnswer
}
