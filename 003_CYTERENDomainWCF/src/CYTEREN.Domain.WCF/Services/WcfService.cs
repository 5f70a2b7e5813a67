/*
 * Application-side facade over the WCF host. StartWcfService stores the ConnectionApi, runs a
 * ServiceHost for it and only afterwards hooks the calendar-state handler. Lookups go through the
 * host's ConnectionApi and fall back to empty results while no host exists. Calendar states
 * reported by the ConnectionApi are reduced to a busy flag, and only changes of that flag reach
 * subscribers of IsOfficeCalenderStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Services.Interfaces;
using CYTEREN.Domain.WCF.Wcf;
using CYTEREN.Utils;

namespace CYTEREN.Domain.WCF.Services;

public class WcfService : IWcfService
{
    /// <summary>
    /// A ReplaySubject keeps every pushed value and replays them to late subscribers. A subscriber
    /// added after a change therefore still receives the current busy state.
    /// </summary>
    private readonly ISubject<bool> _isOfficeCalenderStateChanged;
    private ConnectionApi _connectionApi;
    private ServiceHost _serviceHost;
    /// <summary>
    /// Starts as false, so the first reported state only produces a value if it counts as busy.
    /// </summary>
    private bool _isOfficeCalendarBusy;

    /// <inheritdoc />
    public IObservable<bool> IsOfficeCalenderStateChanged => _isOfficeCalenderStateChanged.AsObservable();

    /// <inheritdoc />
    public IObservable<bool> IsOutlookConnectedChanged => _connectionApi?.IsOutlookConnectedChanged;

    public WcfService()
    {
        _isOfficeCalenderStateChanged = new ReplaySubject<bool>();
    }

    public void StartWcfService(ConnectionApi connectionApi)
    {
        // This overload lets the host create its own event queue.
        StartWcfService(new ServiceHost(connectionApi), connectionApi);
    }

    public void StartWcfService(ServiceHost serviceHost, ConnectionApi connectionApi)
    {
        _connectionApi = connectionApi;
        _serviceHost = serviceHost;
        // The calendar handler is registered only after this call returns. State changes reported
        // before that point are not forwarded.
        _serviceHost.RunAsync().Await();

        RegisterOfficeCalenderStateChanged();
    }

    public void StopWcfService()
    {
        _serviceHost?.Stop();
    }

    public async Task<string> ResolveNumberToNameAsync(string number)
    {
        if (_serviceHost != null)
        {
            // Before any host has been started, this returns an empty string instead of calling
            // the ConnectionApi.
            return await _serviceHost.ConnectionApi.ResolveNumberToNameAsync(number);
        }

        return string.Empty;
    }

    public async Task<List<UccResolvedContact>> FindContactsByNameAsync(string searchTerm,
        CancellationToken cancellationToken)
    {
        if (_serviceHost != null)
        {
            return await _serviceHost.ConnectionApi.FindContactsByNameAsync(searchTerm, cancellationToken);
        }

        // Without a host the result is null, not an empty list, so callers must check for null.
        return null;
    }

    private void RegisterOfficeCalenderStateChanged()
    {
        _serviceHost.ConnectionApi.RegisterOfficeCalenderStateChanged(OnOfficeCalenderStateChanged);
    }

    /// <summary>
    /// Only newState decides the result: Busy and OutOfOffice map to true, and any other state maps
    /// to false. Starting from false, Busy emits true. A following OutOfOffice emits nothing, and a
    /// later free state emits false.
    /// </summary>
    private void OnOfficeCalenderStateChanged(UccOfficeCalendarState oldState, UccOfficeCalendarState newState)
    {
        // Check if the state has changed
        var isOfficeCalendarBusyOld = _isOfficeCalendarBusy;
        if (newState == UccOfficeCalendarState.UccOfficeCalendarStateBusy
            || newState == UccOfficeCalendarState.UccOfficeCalendarStateOutOfOffice)
        {
            _isOfficeCalendarBusy = true;
        }
        else
        {
            _isOfficeCalendarBusy = false;
        }

        // Send the changes only when an actual value has changed (ReplaySubject will always store the previous message)
        if (_isOfficeCalendarBusy != isOfficeCalendarBusyOld)
        {
            _isOfficeCalenderStateChanged.OnNext(_isOfficeCalendarBusy);
        }
    }
}
