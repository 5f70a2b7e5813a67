/*
 * Drives call control over UCI: placing, holding, resuming, parking, forwarding, transferring,
 * conferencing and hanging up calls, sending DTMF, and loading avatar images by hash. Each control
 * method runs the blocking UCI request on a thread-pool task, skips it when Requests is null, and
 * logs failures instead of rethrowing them. Incoming call-state and message-waiting callbacks
 * become events on the event service queue. On connect, running calls are fetched and fed through
 * receiveCallState and the message-waiting state is requested; on disconnect, avatar PNG files
 * written to disk are deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;

using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Services.Uci;


using Call = de.cyteren.integration.uci.java.v30.types.Call;
public class UciCallService : UciService<UciCallEvents, UciCallRequests>, IUciCallService, UciCallEvents
{
    #region Member Fields

    /// <summary>
    /// Maps an avatar hash to its decoded image. It is created on the first lookup, holds only
    /// successful downloads, and is not cleared anywhere in this class.
    /// </summary>
    private Dictionary<string, ImageSource> _avatarCache;
    /// <summary>
    /// Paths of the PNG files written by GetUriOfHashAsync, kept so that OnDisconnect can delete
    /// them. Because it is a set, writing the same hash twice records the path only once.
    /// </summary>
    private readonly HashSet<string> _localCachedAvatarPaths = new();

    #endregion Member Fields

    #region Public Methods

    public UciCallService(IUciConnectionService uciConnectionService = null, IEventService eventService = null, string agentName = null) : base(uciConnectionService, eventService, agentName)
    {
        BeginQueueing();
    }

    public async Task<string> PlaceCallWithPhoneAsync(string phoneNumber, string phoneId)
    {
        // The result follows these rules: an empty string when the request throws (the assignment
        // never happens), null when Requests is null, and otherwise whatever UCI returns.
        var returnValue = string.Empty;
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{phoneNumber}, {phoneId}");
                returnValue = Requests?.placeCallWithPhone(phoneNumber, phoneId, "");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
        return returnValue;
    }

    public async Task HoldAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}");
                // Like every control method here, the returned task completes normally even when
                // the request fails, so callers cannot detect a failure from it.
                Requests?.hold(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task ResumeAsync(string uciCallId, string phoneId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}, {phoneId}");
                Requests?.resume(uciCallId, phoneId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task ParkAndOrbitAsync(string uciCallId, string parkAndOrbitNumber, string phoneId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}, {parkAndOrbitNumber}, {phoneId}");
                Requests?.parkAndOrbit(uciCallId, parkAndOrbitNumber, phoneId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task SwitchPhoneAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}");
                Requests?.switchPhone(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task ForwardAsync(string uciCallId, string phoneNumber)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}, {phoneNumber}");
                Requests?.forward(uciCallId, phoneNumber);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task TransferAsync(string uciCallIdActive, string uciCallIdOnHold)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallIdActive}, {uciCallIdOnHold}");
                Requests?.transfer(uciCallIdActive, uciCallIdOnHold);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task TransferToVoicemailBoxAsync(string uciCallId, string mailboxId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}, {mailboxId}");
                Requests?.transferToVoicemailBox(uciCallId, mailboxId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task PlayDtmfAsync(string uciCallId, string dtmfString)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}, {dtmfString}");
                Requests?.playDtmf(uciCallId, dtmfString);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task MonitorAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}");
                Requests?.monitor(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task HangupCallAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}");
                Requests?.hangupCall(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task<string> PlaceConsultationCallWithPhoneAsync(string phoneNumber, string phoneId, string uciCallId)
    {
        // Follows the same return rules as PlaceCallWithPhoneAsync: an empty string on exception
        // and null when Requests is null.
        var returnValue = string.Empty;
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{phoneNumber}, {phoneId}, {uciCallId}");
                returnValue = Requests?.placeConsultationCallWithPhone(phoneNumber, phoneId, "", uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
        return returnValue;
    }

    public async Task TransferConsultationCallAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}");
                Requests?.transferConsultationCall(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task TransferToConferenceConsultationCallAsync(string uciCallId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}");
                Requests?.transferToConferenceConsultationCall(uciCallId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task ConferenceAsync(List<string> uciCallIds, string phoneId)
    {
        await Task.Run(() =>
        {
            try
            {
                var list = UciUtils.ConvertToJavaLinkedList(uciCallIds);
                // An empty id list sends no conference request.
                if (list.size() == 0)
                    return;
                Logger.Info($"{uciCallIds}, {phoneId}");
                Requests?.conference(list, phoneId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task GrabVoicemailBoxCallerWithPhoneAsync(string uciCallId, string phoneId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{uciCallId}, {phoneId}");
                Requests?.grabVoicemailBoxCallerWithPhone(uciCallId, phoneId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task GetCurrentMessageWaitingStateAsync()
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info("");
                // The task carries no result, so callers learn nothing about the waiting state
                // from this method itself.
                Requests?.getCurrentMessageWaitingState();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task<ImageSource> GetImageSourceOfHashAsync(string avatarHash)
    {
        ImageSource imageSource = null;
        await Task.Run(async () =>
        {
            try
            {
                // A null or empty hash yields null without touching the cache or UCI.
                if (!string.IsNullOrEmpty(avatarHash))
                {
                    // The cache dictionary is created on first use; a hit returns the cached image
                    // without any UCI request.
                    if (!(_avatarCache ??= new()).TryGetValue(avatarHash, out imageSource))
                    {
                        imageSource = await DownloadAsImageSourceOfHashAsync(avatarHash);
                        // Only non-null results are cached, so a failed or empty download is
                        // retried on the next call for the same hash.
                        if (imageSource != null)
                            _avatarCache[avatarHash] = imageSource;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
        return imageSource;
    }

    public async Task<byte[]> GetImageOfHashAsync(string avatarHash)
    {
        return await Task.Run(() =>
        {
            try
            {
                // Returns the raw bytes without caching or conversion. The result is null when
                // Requests is null or the request throws.
                return Requests?.getImageOfHash(avatarHash);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        });
    }

    public async Task<Uri> GetUriOfHashAsync(string avatarHash)
    {
        if (string.IsNullOrEmpty(avatarHash))
            return null;
        Uri imageUri = null;
        // This downloads the image again on every call and does not consult _avatarCache.
        var imageSource = await DownloadAsImageSourceOfHashAsync(avatarHash);
        // The file is named by the hash alone, inside the folder AssemblyUtils.GetTempAppDataBase
        // returns for "WinApp". FileMode.Create overwrites any earlier file for the same hash.
        var filePath = Path.Combine(AssemblyUtils.GetTempAppDataBase("WinApp"), avatarHash);
        await Task.Run(() =>
        {
            try
            {
                using var stream = new FileStream(filePath, FileMode.Create);
                var encoder = new PngBitmapEncoder();
                // Encodes the downloaded image as a single-frame PNG.
                encoder.Frames.Add(BitmapFrame.Create(imageSource));
                encoder.Save(stream);
                imageUri = new Uri(filePath);
                // The path is recorded only after a successful save, so only files actually
                // written are deleted on disconnect. Any failure while encoding or writing is
                // swallowed, and the method then returns null.
                _localCachedAvatarPaths.Add(filePath);
            }
            catch
            {
                // ignored
            }
        });
        return imageUri;
    }

    #endregion

    #region Callbacks from UCI

    public void newMessageWaitingIndicationEvent(MessageWaitingIndicationInfo mwii)
    {
        var newMwi = mwii.getMessageWatingIndication();
        var newMessagesCount = mwii.getNewMessagesCount();
        var newMailboxId = mwii.getVoiceMailBoxId();
        var newMailboxName = mwii.getVoiceMailBoxName();
        // A count that does not parse, such as null or "", leaves newCount at 0; a count of "3"
        // gives 3.
        int.TryParse(newMessagesCount, out var newCount);
        Logger.Info($"New MWI: {newMwi}, count: {newCount}, mailbox id: {newMailboxId}, mailbox name: {newMailboxName}");
        // The indication is logged before the voicemail permission check, but it is queued as an
        // event only when that permission is granted.
        if (!IsPermissionGranted("voicemail"))
            return;
        EventService?.Enqueue(new UciMessageWaitingEvent
        {
            MessageWaitingIndication = newMwi,
            NewMessagesCount = newCount,
            VoiceMailboxId = newMailboxId,
            VoiceMailboxName = newMailboxName
        });
    }

    public void receiveCallState(Call call)
    {
        Logger.Info($"Received UCI Call State event from PBX: {call.getId()} -> {call.getState()}");
        // Live state changes and the calls replayed by GetRunningCalls both pass through here, so
        // consumers see the same event type for both.
        EventService?.Enqueue(new UciCallStateEvent { Call = call });
    }

    public void callChangesIdEvent(CallIdChanges cic)
    {
        // The change is only logged; no event is queued and no call ids are remapped.
        Logger.Error($"Unexpected UCI call ID change event");
    }

    public void acceptCall(AcceptCallRequest acr)
    {
        // We don't expect this event for UCI. We don't provide an "accept call" functionality in this integration anyway.
    }

    #endregion Callbacks from UCI

    #region 'Load initial values on connect'

    protected override void OnConnect()
    {
        base.OnConnect();
        Enqueue(GetRunningCalls);
        Enqueue(GetCurrentMessageWaitingStateAsync);
    }

    protected override void OnDisconnect()
    {
        base.OnDisconnect();
        // After the base handling, avatar files written by GetUriOfHashAsync are removed on every
        // disconnect.
        DeleteLocalCachedAvatars();
    }

    private async Task GetRunningCalls()
    {
        try
        {
            Logger.Info("");
            var callIds = await GetCallIdsAsync();
            // GetCallIdsAsync never returns null, so a missing Requests or a failed id query
            // simply means no calls are replayed.
            foreach (var callId in callIds)
            {
                Logger.Info($"{callId}");
                // Each state is fetched by id and passed to receiveCallState as if UCI had pushed
                // it. The try surrounds the whole loop, so an exception for one call stops the
                // replay of the remaining calls.
                var call = Requests?.getCallState(callId);
                receiveCallState(call);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    #endregion

    #region Private Methods

    private async Task<List<string>> GetCallIdsAsync()
    {
        List<string> returnValue = null;
        await Task.Run(() =>
        {
            try
            {
                Logger.Trace("");
                var javaCallIds = Requests?.getCallIds();
                returnValue = UciUtils.ConvertToStringList(javaCallIds);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
        // A null result from a failed or skipped request becomes an empty list.
        return returnValue ?? new List<string>();
    }

    private void DeleteLocalCachedAvatars()
    {
        // A file that cannot be deleted is logged and skipped. The set is cleared afterwards
        // regardless, so that file is not retried on a later disconnect.
        foreach (var localCachedAvatarPath in _localCachedAvatarPaths)
        {
            try
            {
                File.Delete(localCachedAvatarPath);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        _localCachedAvatarPaths.Clear();
    }

    private async Task<BitmapImage> DownloadAsImageSourceOfHashAsync(string avatarHash)
    {
        BitmapImage imageSource = null;
        await Task.Run(() =>
        {
            try
            {
                Logger.Trace($"{avatarHash}");
                var javaImage = Requests?.getImageOfHash(avatarHash);
                // UciUtils converts the Java image into a BitmapImage. On any exception, the
                // method returns null.
                imageSource = UciUtils.ConvertJavaImageToImageSource(javaImage);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
        return imageSource;
    }

    #endregion Private Methods
}
