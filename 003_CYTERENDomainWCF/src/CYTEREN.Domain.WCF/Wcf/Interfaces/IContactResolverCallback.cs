using CoreWCF;
using CYTEREN.Domain.WCF.Model;

namespace CYTEREN.Domain.WCF.Wcf.Interfaces;

/// <summary>
/// Request-reply callbacks: the service waits for the client to answer each call, so a slow
/// resolver delays the caller.
/// </summary>
public interface IContactResolverCallback
{
    /// <summary>
    /// Is the desktop client / outlook plugin part of the resolver list at all?
    /// </summary>
    /// <returns>true if number should be asked, false otherwise</returns>
    [OperationContract()]
    bool IsResolverReady();

    /// <summary>
    /// Resolve name from number, desktop client or the outlook plugin or any external resolver will call this
    /// </summary>
    /// <param name="number">The number to resolve the name from</param>
    /// <returns>A structure containing name and full name (if any), will be empty if there is nothing found</returns>
    [OperationContract()]
    UccResolvedContact ResolveNumberToName(string number);

    /// <summary>
    /// (e.g.) A drop down in outlook requires searching for names based on numbers. The outlook plugin will use this method
    /// </summary>
    /// <param name="searchString">The search string</param>
    /// <returns>A structure containing name and full name (if any), can be empty if there is nothing found</returns>
    [OperationContract()]
    List<UccResolvedContact> FindContactsByName(string searchString);
}
