using CoreWCF;
using CYTEREN.Domain.WCF.Model;

namespace CYTEREN.Domain.WCF.Wcf.Interfaces;

/// <summary>
/// A session is required, which ties the ICalendarStateCallback channel to the calling client.
/// One-way operations give the caller no reply and no fault, so registration can only be confirmed
/// with IsCalendarStateCallbackRegistered.
/// </summary>
[ServiceContract(Namespace = "http://cyteren/winapp", Name = "CalendarStateApi", CallbackContract = typeof(ICalendarStateCallback), SessionMode = SessionMode.Required)]
public interface ICalendarStateApi
{
    /// <summary>
    /// Called from running startup process, so that outlook will be asked again about it's current state
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void OfficeCalendarStateChanged(UccOfficeCalendarState oldOfficeCalendarState, UccOfficeCalendarState newOfficeCalendarState, string calendarSourceName);

    /// <summary>
    /// Checks whether the client registered for callback yet
    /// </summary>
    /// <returns>True if callback was already registered, false otherwise</returns>
    [OperationContract(IsOneWay = false)]
    bool IsClientInterestedInCalendarState();

    /// <summary>
    /// Calendar state source registiere itself as the outlook adapter
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void RegisterCalendarStateCallback(string resolverName);

    /// <summary>
    /// Calendar state source unregister again
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void UnRegisterCalendarStateCallback();

    /// <summary>
    /// Checks whether the outlook adapter registered for callback yet
    /// </summary>
    /// <returns>True if callback was already registered , false otherwise</returns>
    [OperationContract(IsOneWay = false)]
    bool IsCalendarStateCallbackRegistered();
}
