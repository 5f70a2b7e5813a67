/*
 * Exposes UCI conference-room control: moving a call into a room, joining, muting, listening,
 * raising a hand, dialing a number into a room, hanging up, leaving or quitting, and setting who
 * may speak. Each request runs on a thread-pool task, is skipped when Requests is null, and logs
 * instead of rethrowing, so callers never see a failure. Conference call-state callbacks become
 * UciConferenceCallStateEvent entries on the event service queue. On connect, every room's
 * existing calls are fetched and replayed through that same callback, so consumers receive the
 * starting state as ordinary events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;

using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Uci;

public class UciConferenceService : UciService<UciConferenceCallEvents, UciConferenceCallRequests>, IUciConferenceService, UciConferenceCallEvents
{
    #region Public Methods

    public UciConferenceService(IUciConnectionService uciConnectionService = null, IEventService eventService = null, string agentName = null) : base(uciConnectionService, eventService, agentName)
    {
        // Queueing is begun here, before OnConnect adds its initial load with Enqueue.
        BeginQueueing();
    }

    public async Task TransferToConferenceAsync(string uciRoomId, string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciRoomId}, {uciCallId}");
                Requests?.transferToConference(uciRoomId, uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task JoinConferenceAsync(string uciRoomId, string phoneId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciRoomId}, {phoneId}");
                Requests?.joinToConference(uciRoomId, phoneId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    /// <summary>
    /// Room-scoped operations take uciRoomId, while mute, listen, raise-hand, hang-up and
    /// only-one-can-speak take a call id. Nothing here checks which kind of id is passed.
    /// </summary>
    public async Task MuteToConferenceAsync(string uciCallId, bool mute)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}, {mute}");
                // The mute and listen flags are sent exactly as given, so these methods set the
                // state rather than toggling it.
                Requests?.muteToConference(uciCallId, mute);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task ListenToConferenceAsync(string uciCallId, bool listen)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}, {listen}");
                Requests?.listenToConference(uciCallId, listen);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task RaiseHandToConferenceAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}, {uciCallId}");
                Requests?.wantToTalkToConference(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task CallNumberToConferenceAsync(string uciRoomId, string phoneNumber)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciRoomId}, {phoneNumber}");
                Requests?.callNumberToConference(uciRoomId, phoneNumber);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task HangupConferenceCallAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}");
                // Acts on a single call id through the conference request interface, whereas the
                // leave and quit methods below act on a room id.
                Requests?.hangupCall(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task LeaveConferenceCallAsync(string uciRoomId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciRoomId}");
                Requests?.leaveConference(uciRoomId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task QuitConferenceCallAsync(string uciRoomId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciRoomId}");
                Requests?.quitConference(uciRoomId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task AllHearInRoomAsync(string uciRoomId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciRoomId}");
                Requests?.allHearInRoom(uciRoomId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task AllCanSpeakInRoomAsync(string uciRoomId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciRoomId}");
                Requests?.allCanSpeakInRoom(uciRoomId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task OnlyOneCanSpeakInRoomAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}");
                // Despite the room-level name, this request is addressed by a call id, not a room
                // id.
                Requests?.onlyOneCanSpeakInRoom(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    #endregion

    #region Callbacks from UCI

    public void receiveConferenceCallState(ConferenceCall conferenceCall)
    {
        Logger.Info($"{conferenceCall.getId()} -> {conferenceCall.getState()}");
        // Both live pushes and the calls replayed by GetRunningConferenceCalls arrive here, and
        // each is enqueued without further filtering.
        EventService?.Enqueue(new UciConferenceCallStateEvent { ConferenceCall = conferenceCall });
    }

    #endregion

    #region 'Load initial values on connect'

    protected override void OnConnect()
    {
        base.OnConnect();
        Enqueue(GetRunningConferenceCalls);
    }

    private async Task GetRunningConferenceCalls()
    {
        try
        {
            Logger.Info("");
            var conferenceRoomIds = await GetConferenceRoomsAsync();
            // GetConferenceRoomsAsync never returns null, so when there are no rooms or the room
            // query fails, nothing is replayed.
            foreach (var conferenceRoomId in conferenceRoomIds)
            {
                Logger.Info($"{conferenceRoomId}");
                var javaConferenceCalls = Requests?.getAllConferenceCallsInRoom(conferenceRoomId);
                // A null result for a room, including when Requests is null, skips that room.
                if (javaConferenceCalls != null)
                {
                    for (var i = 0; i < javaConferenceCalls.size(); i++)
                    {
                        var javaConferenceCall = (ConferenceCall)javaConferenceCalls.get(i);
                        // Null entries in the Java list are skipped. Each remaining call is passed
                        // to receiveConferenceCallState, so it is logged and queued like a live
                        // update.
                        if (javaConferenceCall == null) continue;
                        receiveConferenceCallState(javaConferenceCall);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The try covers the whole loop, so an exception in one room stops the replay of all
            // later rooms.
            Logger.Error(ex);
        }
    }

    private async Task<List<string>> GetConferenceRoomsAsync()
    {
        List<string> returnValue = null;
        await Task.Run(() =>
        {
            try
            {
                Logger.Trace("");
                var javaConferenceRoomIds = Requests?.getAllConferences();
                returnValue = UciUtils.ConvertToStringList(javaConferenceRoomIds);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
        // A null result from a failed or skipped request becomes an empty list.
        return returnValue ?? new List<string>();
    }

    #endregion
}
