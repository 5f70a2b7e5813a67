/*
 * Calendar-state part of the WCF API. Clients register, unregister and query their callback
 * through the WcfCallbackRegistrar base. The base identifies each client by the callback channel
 * of the current WCF operation, so these methods only work inside a service call. The state
 * handling itself is left to subclasses.
 */
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Wcf.Interfaces;

namespace CYTEREN.Domain.WCF.Wcf;

public abstract class CalendarStateApi : WcfCallbackRegistrar<ICalendarStateCallback>, ICalendarStateApi
{
    /// <inheritdoc />
    public void RegisterCalendarStateCallback(string resolverName)
    {
        RegisterCallback(resolverName);
    }


    /// <inheritdoc />
    public void UnRegisterCalendarStateCallback()
    {
        UnRegisterCallback();
    }

    /// <inheritdoc />
    public bool IsCalendarStateCallbackRegistered()
    {
        // When the caller is registered, the base also starts a background keep-alive. It calls
        // GetOfficeCalendarState on every registered channel and drops any channel whose call
        // throws.
        return IsCallbackRegistered();
    }

    /// <inheritdoc />
    protected override void KeepAliveCallback()
    {
        // Make sure that the callback channel is still connected
        InvokeCallbacks(
            callback => callback.GetOfficeCalendarState(), false);
    }

    #region Implementing ICalendarStateApi
    public abstract void OfficeCalendarStateChanged(UccOfficeCalendarState oldOfficeCalendarState, UccOfficeCalendarState newOfficeCalendarState, string calendarSourceName);
    public abstract bool IsClientInterestedInCalendarState();
    #endregion
}
