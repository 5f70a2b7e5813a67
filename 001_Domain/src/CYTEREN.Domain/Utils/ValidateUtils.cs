using Splat;

namespace CYTEREN.Domain.Utils;

/// <summary>
/// Falls back from injected to resolver-registered services, failing early with the missing type's
/// name.
/// </summary>
public static class ValidateUtils
{
    /// <summary>
    /// The service handed in, else the one registered in the resolver; a service that neither holds is a composition error.
    /// </summary>
    public static T EnsureService<T>(this T? service) where T : class =>
        service ?? Locator.Current.GetService<T>() ??
        throw new InvalidOperationException($"{typeof(T).Name} is not registered");
}
