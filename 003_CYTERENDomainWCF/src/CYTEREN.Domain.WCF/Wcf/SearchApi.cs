/*
 * Declares the function-key search as abstract. A subclass decides how matches are found and
 * whether avatars are included.
 */
using System.Threading.Tasks;
using NLog;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Wcf.Interfaces;

namespace CYTEREN.Domain.WCF.Wcf;

public abstract class SearchApi : ISearchApi
{
    #region Implementing ISearchApi
    public abstract Task<UccFunctionKeySearchResult> SearchFunctionKeys(string searchTerm, bool includeAvatar);
    #endregion
}
