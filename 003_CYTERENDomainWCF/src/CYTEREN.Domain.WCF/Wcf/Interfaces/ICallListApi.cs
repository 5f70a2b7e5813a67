using CoreWCF;

namespace CYTEREN.Domain.WCF.Wcf.Interfaces;

/// <summary>
/// No CallbackContract here. The Task carries no value; the result is identified by requestId.
/// </summary>
[ServiceContract(Namespace = "http://cyteren/winapp", Name = "CallListApi", SessionMode = SessionMode.Required)]
public interface ICallListApi
{
    /// <summary>
    /// Requests for the missed call list
    /// </summary>
    /// <param name="maxCount">Maximum number of entries to be returned</param>
    /// <param name="showGroupCalls">Shall group calls be included?</param>
    /// <param name="suppressDuplicates">Eliminate double entries in the result</param>
    /// <param name="requestId">Unique Id that will identify the method result in UccMissedCallListChangedEvent</param>
    /// <param name="isManualRequest">Whether the call is a manual request, which can switch on a flag in UccMissedCallListChangedEvent</param>
    [OperationContract(IsOneWay = false)]
    Task RequestCallProtocolAsync(int maxCount, bool showGroupCalls, bool suppressDuplicates, string requestId, bool isManualRequest);
}
