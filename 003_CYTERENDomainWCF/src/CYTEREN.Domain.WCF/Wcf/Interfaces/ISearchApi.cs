using CoreWCF;
using CYTEREN.Domain.WCF.Model;

namespace CYTEREN.Domain.WCF.Wcf.Interfaces;

[ServiceContract(Namespace = "http://cyteren/winapp", Name = "SearchApi", SessionMode = SessionMode.Required)]
public interface ISearchApi
{
    /// <summary>
    /// Searches the function keys (address book entries and users) for the search term
    /// </summary>
    [OperationContract(IsOneWay = false)]
    Task<UccFunctionKeySearchResult> SearchFunctionKeys(string searchTerm, bool includeAvatar);
}
