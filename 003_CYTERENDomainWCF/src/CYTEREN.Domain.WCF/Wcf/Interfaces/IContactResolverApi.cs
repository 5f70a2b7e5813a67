using CoreWCF;
using CYTEREN.Domain.WCF.Model;

namespace CYTEREN.Domain.WCF.Wcf.Interfaces;

/// <summary>
/// Registration and readiness calls are one-way and return no error. IsResolverCallbackRegistered
/// is the only request-reply check that a registration took effect.
/// </summary>
[ServiceContract(Namespace = "http://cyteren/winapp", Name = "ContactResolverApi", CallbackContract = typeof(IContactResolverCallback), SessionMode = SessionMode.Required)]
public interface IContactResolverApi
{		
    /// <summary>
    /// Cyteren Desktop Client and Outlook plugin will call this method to register itself as an external number resolver
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void RegisterResolverCallback(string resolverName);

		
    /// <summary>
    /// Check whether the resolver is registered at all
    /// </summary>
    /// <returns>true/false</returns>
    [OperationContract()]
    bool IsResolverCallbackRegistered();
		

    /// <summary>
    /// Updates the state of the resolver, will be repeated in defined intervals, and desktop client should get number resolving from this resolver as long as it checks as 'ready'
    /// </summary>
    /// <param name="isReady"></param>
    [OperationContract(IsOneWay = true)]
    void ResolverReady(bool isReady);


    /// <summary>
    /// Callback will not be used anymore
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void UnRegisterResolverCallback();
}
