/*
 * Forwards call-completion-on-busy requests for a call ID to the UCI request interface. It also
 * turns incoming CCBS call-state callbacks into UciCcbsEvent objects on the event service queue.
 * Both request methods run the blocking UCI call on a thread-pool task and do nothing when
 * Requests is null. They log exceptions instead of rethrowing, so the returned task completes
 * normally even when the request fails.
 */
using System;
using System.Threading.Tasks;

using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;

using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;

namespace CYTEREN.Domain.Services.Uci;

public class UciCallCompletionBusySubscriberService : UciService<UciCcbsCallEvents, UciCcbsCallRequests>, IUciCallCompletionBusySubscriberService, UciCcbsCallEvents
{
    public UciCallCompletionBusySubscriberService(IUciConnectionService uciConnectionService = null, IEventService eventService = null, string agentName = null) : base(uciConnectionService, eventService, agentName)
    {
    }

    public async Task CCBSAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}");
                Requests?.ccbs(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task RemoveAvailableCcbsAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}");
                Requests?.removeAvailableCcbs(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    #region Callbacks from UCI

    public void receiveCcbsCallState(CcbsCall ccbsCall)
    {
        Logger.Info($"{ccbsCall.getId()}");
        // Any processing of the state is left to whoever reads the event queue. When EventService
        // is null, the state is only logged.
        EventService?.Enqueue(new UciCcbsEvent { CcbsCall = ccbsCall });
    }

    public void receiveCcbsAccountState(de.cyteren.integration.uci.java.v30.values.CcbsAccountState cas)
    {
    }

    #endregion
}
