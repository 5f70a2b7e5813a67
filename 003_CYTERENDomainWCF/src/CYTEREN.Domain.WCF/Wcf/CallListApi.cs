/*
 * Declares the call-protocol request as abstract. A subclass decides how the count limit, group
 * calls and duplicate suppression are applied.
 */
using System.Threading.Tasks;
using NLog;
using CYTEREN.Domain.WCF.Wcf.Interfaces;

namespace CYTEREN.Domain.WCF.Wcf;

public abstract class CallListApi : ICallListApi
{
    #region Implementing ICallListApi
    public abstract Task RequestCallProtocolAsync(int maxCount, bool showGroupCalls, bool suppressDuplicates, string requestId,
        bool isManualRequest);
    #endregion
}
