/*
 * The single service object behind all six WCF contracts that ServiceHost publishes on one
 * endpoint. Most operations are abstract. The concrete ones forward event-callback registration to
 * the UccEventQueue assigned by ServiceHost, or return fixed settings. WcfService reaches this
 * object through the host to resolve numbers, find contacts and subscribe to calendar-state
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoreWCF;
using NLog;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Model.Events;
using CYTEREN.Domain.WCF.Wcf.Interfaces;

namespace CYTEREN.Domain.WCF.Wcf;

/// <summary>
/// With InstanceContextMode.Single and ConcurrencyMode.Multiple, one instance serves every client
/// and calls may run in parallel. Any state a subclass keeps here must therefore be guarded against
/// concurrent access.
/// </summary>
[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
public abstract class ConnectionApi : IConnectionApi, ITelephonyApi, ICallListApi, ISearchApi, IContactResolverApi, ICalendarStateApi
{
    protected readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    ///     Returns the event queue to which events can be added.
    ///     Might NOT be initialized immediately after object creation but only after successful starting the WCF service (possible race conditions!).
    /// </summary>
    public UccEventQueue EventQueue { get; set; }

    protected ConnectionApi()
    {
    }
                                
    #region Implementing IConnectionApi
    public abstract IObservable<bool> IsOutlookConnectedChanged { get; }
    public abstract UccServerConnectionState ConnectionState();
    public abstract Task<string> ResolveNumberToNameAsync(string number);
    public abstract Task<List<UccResolvedContact>> FindContactsByNameAsync(string searchTerm, CancellationToken cancellationToken);

    #endregion

    #region Implementing ITelephonyApi

    public abstract string PlaceCallEx(string phoneNumber, UccPhoneNumberSource phoneNumberSource);
    public abstract void HangupCall(string callParticipantId);
    public abstract string GetCountryCode();
    public abstract string GetAreaCode();
    public abstract int GetInternalNumberLength();

    #endregion

    #region Implementing ICallListApi
    /// <inheritdoc />
    public abstract Task RequestCallProtocolAsync(int maxCount, bool showGroupCalls, bool suppressDuplicates, string requestId, bool isManualRequest);
    #endregion

    #region Implementing ISearchApi
    public abstract Task<UccFunctionKeySearchResult> SearchFunctionKeys(string searchTerm, bool includeAvatar);
    #endregion

    #region Implementing IContactResolverApi

    /// <inheritdoc />
    public void RegisterCallback(int filter)
    {
        Logger.Trace("");

        // While EventQueue is still null, registration is silently dropped; ServiceHost sets the
        // queue in its constructor. The filter value is passed on unchanged.
        EventQueue?.RegisterCallback(filter);
    }

    /// <inheritdoc />
    public void UnRegisterCallback()
    {
        Logger.Trace("");

        // Does nothing while no queue has been assigned.
        EventQueue?.UnRegisterCallback();
    }

    /// <inheritdoc />
    public bool IsCallbackRegistered()
    {
        // Reports false when no queue is assigned yet.
        return EventQueue?.IsCallbackRegistered() ?? false;
    }

    public int GetLogLevel()
    {
        // This setting and the two following ones return fixed values, independent of any
        // configuration.
        return 3;
    }

    public int GetMaxCountArchiveFiles()
    {
        return 5;
    }

    public string GetUiCulture()
    {
        return "de-DE";
    }

    /// <summary>
    /// The resolver and calendar members must be implemented by a subclass. ConnectionApi does not
    /// inherit from ContactResolverApi or CalendarStateApi, so it does not receive their
    /// implementations.
    /// </summary>
    public abstract void RegisterResolverCallback(string resolverName);
    public abstract void ResolverReady(bool isReady);
    public abstract void UnRegisterResolverCallback();
    public abstract bool IsResolverCallbackRegistered();
    #endregion

    #region Implementing ICalendarStateApi
    /// <inheritdoc />
    public abstract void RegisterCalendarStateCallback(string resolverName);

    public abstract void OfficeCalendarStateChanged(UccOfficeCalendarState oldOfficeCalendarState, UccOfficeCalendarState newOfficeCalendarState, string calendarSourceName);

    /// <inheritdoc />
    public abstract bool IsClientInterestedInCalendarState();

    /// <inheritdoc />
    public abstract void UnRegisterCalendarStateCallback();

    /// <inheritdoc />
    public abstract bool IsCalendarStateCallbackRegistered();
    #endregion

    #region WCF Interface declaration specific

    /// <summary>
    ///     This method exists solely for two binary compatible WCF interfaces
    /// </summary>
    public abstract void RegisterOfficeCalenderStateChanged(Action<UccOfficeCalendarState, UccOfficeCalendarState> handler);
    #endregion

}
