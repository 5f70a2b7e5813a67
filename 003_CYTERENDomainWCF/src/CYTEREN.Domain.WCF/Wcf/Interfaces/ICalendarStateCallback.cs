using CoreWCF;
using CYTEREN.Domain.WCF.Model;

namespace CYTEREN.Domain.WCF.Wcf.Interfaces;

/// <summary>
/// Request-reply callback: the service waits for the calendar source to answer each call.
/// </summary>
public interface ICalendarStateCallback
{
    /// <summary>
    /// Let the calendar state source to tell UCC about its own state
    /// </summary>
    /// <returns>state of local client (UccOfficeCalendarStateFree/ccOfficeCalendarStateBusy/ccOfficeCalendarStateOutOfOffice/ccOfficeCalendarStateUnknown)</returns>
    [OperationContract(IsOneWay = false)]
    UccOfficeCalendarState GetOfficeCalendarState();
}
