/*
 * Contact-resolver part of the WCF API, built on WcfCallbackRegistrar. Resolvers register their
 * callback channel under a name. ResolverReady marks that channel as enabled or disabled, so
 * invocations with skipDisabled set reach only resolvers that declared themselves ready.
 */
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Wcf.Interfaces;

namespace CYTEREN.Domain.WCF.Wcf;

public abstract class ContactResolverApi : WcfCallbackRegistrar<IContactResolverCallback>, IContactResolverApi
{
    #region Implementing IContactResolverApi
    /// <inheritdoc />
    public void RegisterResolverCallback(string resolverName)
    {
        RegisterCallback(resolverName);
    }

    /// <inheritdoc />
    public void ResolverReady(bool isReady)
    {
        // true adds the calling channel to the enabled set and false removes it, while the
        // registration itself stays in place.
        EnableCallback(isReady);
    }

    /// <inheritdoc />
    public void UnRegisterResolverCallback()
    {
        UnRegisterCallback();
    }

    /// <inheritdoc />
    public bool IsResolverCallbackRegistered()
    {
        return IsCallbackRegistered();
    }

    /// <inheritdoc />
    protected override void KeepAliveCallback()
    {
        // Make sure that the callback channel is still connected
        InvokeCallbacks(
            callback => callback.IsResolverReady(), false);
    }
    #endregion
}
