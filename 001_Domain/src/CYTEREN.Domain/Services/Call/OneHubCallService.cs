using System.Collections.ObjectModel;
using DynamicData;
using NLog;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Call;

/// <summary>
/// The data that the PBX keeps for a call (e.g. the operator's note); a value the PBX accepted shows on the call's participant.
/// </summary>
public class OneHubCallService : IOneHubCallService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private IRestCallsService? _restCallsService;
    private IPhoneService? _phoneService;

    public OneHubCallService(IRestCallsService? restCallsService = null, IPhoneService? phoneService = null)
    {
        _restCallsService = restCallsService;
        _phoneService = phoneService;
    }

    public async Task SetCallDataAsync(string uciCallId, string key, string value)
    {
        _restCallsService = _restCallsService.EnsureService();
        _phoneService = _phoneService.EnsureService();

        Logger.Info($"Set call data {key} of UCI call {uciCallId}");
        await _restCallsService.SetCallDataAsync(uciCallId, key, value);

        using (_phoneService.Connect().Bind(out ReadOnlyObservableCollection<CallGroup> callGroups).Subscribe())
        {
            callGroups.SelectMany(callGroup => callGroup.CallParticipants)
                .FirstOrDefault(callParticipant => callParticipant.CallId == uciCallId)
                ?.SetCallData(key, value);
        }
    }
}
