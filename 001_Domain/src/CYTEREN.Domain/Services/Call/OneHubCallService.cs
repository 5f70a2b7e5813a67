/*
 * Keeps PBX call data and the call participants in step. SetCallDataAsync writes a value through
 * the REST calls service and then puts it on the participant whose CallId matches. The
 * constructor's subscription reads the stored data of each new UCI call id and copies every key
 * onto that participant. Services passed as null are resolved on first use.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Call;

/// <summary>
/// The data that the PBX keeps for a call (e.g. the operator's note); a value the PBX accepted shows on the call's participant,
/// and a call that arrives brings the data that the PBX holds for it (set by the other side, e.g. a queue's bot).
/// </summary>
public class OneHubCallService : IOneHubCallService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private IRestCallsService? _restCallsService;
    private IPhoneService? _phoneService;

    public OneHubCallService(IRestCallsService? restCallsService = null, IPhoneService? phoneService = null, IEventService? eventService = null)
    {
        _restCallsService = restCallsService;
        _phoneService = phoneService;
        // Distinct remembers every id for the service's lifetime, so data is read only at a call's
        // first state event. Data the other side sets later is not read again.
        EventReceiverObservable.Of<UciCallStateEvent>(EventType.UciCallStateEvent, eventService)
            .Select(callStateEvent => callStateEvent.Call.getId())
            .Distinct()
            .Subscribe(uciCallId => _ = ReadCallDataAsync(uciCallId));
    }

    public async Task SetCallDataAsync(string uciCallId, string key, string value)
    {
        _restCallsService = _restCallsService.EnsureService();

        Logger.Info($"Set call data {key} of UCI call {uciCallId}");
        await _restCallsService.SetCallDataAsync(uciCallId, key, value);

        // The value is set locally only after the REST call returned; a failure throws before this
        // line.
        SetOnParticipant(uciCallId, key, value);
    }

    private async Task ReadCallDataAsync(string uciCallId)
    {
        try
        {
            _restCallsService = _restCallsService.EnsureService();
            // A null result counts as no data.
            foreach (var (key, value) in await _restCallsService.GetCallDataAsync(uciCallId) ?? new Dictionary<string, string>())
            {
                SetOnParticipant(uciCallId, key, value);
            }
        }
        catch (Exception exception)
        {
            Logger.Warn($"Call data of UCI call {uciCallId} not read: {exception.Message}");
        }
    }

    private void SetOnParticipant(string uciCallId, string key, string value)
    {
        _phoneService = _phoneService.EnsureService();
        // The collection is filled only while the short-lived binding is subscribed, so only the
        // call groups it receives then are searched. If no participant matches, the value is
        // dropped.
        using (_phoneService.Connect().Bind(out ReadOnlyObservableCollection<CallGroup> callGroups).Subscribe())
        {
            callGroups.SelectMany(callGroup => callGroup.CallParticipants)
                .FirstOrDefault(callParticipant => callParticipant.CallId == uciCallId)
                ?.SetCallData(key, value);
        }
    }
}
