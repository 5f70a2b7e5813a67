/*
 * Tracks the user's phone ids and primary phone, reads and writes phone settings such as display
 * number and call waiting, and registers this client's SIP soft phone. On connect it queues a load
 * of the phone ids and primary phone. If the connection enables the soft phone, it then queues the
 * SIP registration and a switch of the primary phone to the own soft phone when the current
 * primary is a ".WinClient" id. Phone ids are published as DynamicData change sets and the primary
 * phone through a replay subject, while the registration result goes out as a
 * UciSoftPhoneConfigurationEvent. A counter of pending own registrations lets
 * newSoftPhoneRegisteredEvent tell the echo of its own registration apart from another client
 * taking the same soft phone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Phone;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using JavaList = java.util.List;

namespace CYTEREN.Domain.Services.Uci;

public class UciPhoneService : UciService<UciPhoneEvents, UciPhoneRequests>, IUciPhoneService
{
    #region Public Properties

    /// <summary>
    /// Written only by RegisterSipPhone. It is null until a registration has run, and it becomes
    /// "SIP/" alone if the config gave no user id.
    /// </summary>
    public string? OwnSoftPhoneId { get; private set; }

    public IObservable<string?> PrimaryPhoneChanged => _primaryPhoneChanged.AsObservable();

    /// <summary>Another client of the user registered the soft phone that this client registered.</summary>
    public IObservable<Unit> SoftPhoneRegisteredElsewhere => _softPhoneRegisteredElsewhere.AsObservable();

    #endregion Public Properties

    #region Private Fields

    private readonly ISourceList<string> _phoneIds;
    private string? _primaryPhone;
    private readonly ISubject<string?> _primaryPhoneChanged;
    private readonly ISubject<Unit> _softPhoneRegisteredElsewhere = new Subject<Unit>();
    /// <summary>
    /// Counts own SIP registrations whose echo event has not arrived yet; it is raised before each
    /// registerSipPhone call and lowered by the matching event or by a failed registration.
    /// </summary>
    private int _pendingOwnSoftPhoneRegistrations;

    #endregion Private Fields

    #region Construction

    public UciPhoneService(IUciConnectionService? uciConnectionService = null, IEventService? eventService = null, string? agentName = null)
        : base(uciConnectionService, eventService, agentName)
    {
        _phoneIds = new SourceList<string>();
        // A replay size of one gives a late subscriber the latest primary phone at once, including
        // the null pushed on disconnect.
        _primaryPhoneChanged = new ReplaySubject<string?>(1);

        BeginQueueing();
    }

    #endregion Construction
        
    #region IUciPhoneService
        
    public  IObservable<IChangeSet<string>> ConnectPhoneIds()
    {
        return _phoneIds.Connect();
    }
        
    public async Task<List<string>> GetPhoneInfosAsync()
    {
        List<string>? result = null;
            
        await Task.Run(() =>
        {
            try
            {
                var phones = Requests?.getPhoneIds();
                
                Logger.Trace($"");
                // If this throws, result stays null and becomes an empty list below.
                result = UciUtils.ConvertToStringList(phones).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
            
        return result ?? new List<string>();
    }
        
    public async Task<string> GetPrimaryPhoneIdAsync()
    {
        var result = string.Empty;

        await Task.Run(() =>
        {
            try
            {
                Logger.Trace($"");
                // With Requests null the ?. assignment stores null, not the empty string; an
                // exception keeps the empty string.
                result = Requests?.getPrimaryPhoneId();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
            
        return result;
    }
        
    public async Task SetPrimaryPhoneIdAsync(string phoneId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{phoneId}");
                Requests?.setPrimaryPhoneId(phoneId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task<string> GetDisplayNumberIdAsync()
    {
        var result = string.Empty;

        await Task.Run(() =>
        {
            try
            {
                Logger.Trace($"");
                result = Requests?.getDisplayNumberId();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
            
        return result;
    }
        
    public async Task SetDisplayNumberIdAsync(string displayNumberId)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{displayNumberId}");
                Requests?.setDisplayNumberId(displayNumberId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    public async Task<List<PhoneNumberInfo>?> GetAvailableDisplayNumbersAsync()
    {
        return await Task.Run(() =>
        {
            try
            {
                Logger.Trace($"");
                var jList = Requests?.getAvailableDisplayNumbers();
                var phoneNumberInfos = new List<PhoneNumberInfo>();

                if (jList == null)
                {
                    return phoneNumberInfos;
                }

                // Each item is cast to PhoneNumber; a failing cast or call is logged and yields an
                // empty list, so every path returns a list.
                for (var i = 0; i < jList.size(); i++)
                {
                    var phoneNumberInfo = new PhoneNumberInfo((PhoneNumber)jList.get(i));
                    phoneNumberInfos.Add(phoneNumberInfo);
                }
                
                return phoneNumberInfos;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return new List<PhoneNumberInfo>();
        });
    }

    public async Task<bool> GetCallWaitingIndicationAsync()
    {
        var result = false;

        await Task.Run(() =>
        {
            try
            {
                Logger.Trace($"");
                result = Requests?.getCallWaitingIndication() ?? false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
            
        return result;
    }
        
    public async Task SetCallWaitingIndicationAsync(bool enable)
    {
        await Task.Run(() =>
        {
            try
            {
                Logger.Info($"{enable}");
                Requests?.setCallWaitingIndication(enable);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
    }

    #endregion IUciPhoneService

    #region UciPhoneEvents

    public void newSoftPhoneRegisteredEvent(SoftPhoneRegistrationInfo registeredSoftPhoneId)
    {
        Logger.Trace($"{registeredSoftPhoneId}");

        // the PBX tells every client of the user, the registering one too: one event per own registration is ours
        if (Interlocked.Decrement(ref _pendingOwnSoftPhoneRegistrations) >= 0)
        {
            // The decrement left 0 or more, so this event used up one pending own registration.
            // For example, after one registration the counter is 1 and the first event takes it to
            // 0.
            return;
        }

        // Otherwise the counter went from 0 to -1; this restores 0, and the event is checked
        // against the own soft phone id.
        Interlocked.Increment(ref _pendingOwnSoftPhoneRegistrations);
        // Only an event for this client's own soft phone id signals the elsewhere registration;
        // other phone ids are ignored.
        if (OwnSoftPhoneId != null && registeredSoftPhoneId.getPhoneId() == OwnSoftPhoneId)
        {
            _softPhoneRegisteredElsewhere.OnNext(Unit.Default);
        }
    }

    public void phonesChangedEvent(JavaList phoneIds)
    {
        // Edit replaces the whole list in one batch, so subscribers get one change set instead of
        // a clear followed by adds.
        _phoneIds.Edit(innerList =>
        {
            innerList.Clear();
            innerList.AddRange(UciUtils.ConvertToStringList(phoneIds).ToList());
        });

        Logger.Trace($"{_phoneIds}");
    }

    public void primaryPhoneChangedEvent(string phoneId)
    {
        Enqueue(() => SetPrimaryPhoneAsync(phoneId));
    }

    #endregion UciPhoneEvents

    #region UciService

    protected override void OnConnect()
    {
        base.OnConnect();
            
        // Queued first because it loads the ids and the primary phone that the later steps read.
        Enqueue(SetPhoneSettingsAsync);

        if (!UciConnectionService!.SoftPhoneEnabled)
        {
            return;
        }

        Enqueue(RegisterSipPhone);
            
        // The lambda reads _primaryPhone and OwnSoftPhoneId when it runs, not when it is queued;
        // it is queued after the steps that set them. A primary id containing ".WinClient" is
        // replaced by the own SIP id, and any other is kept.
        Enqueue(() => IsPhoneSoftPhone(_primaryPhone) ? SetPrimaryPhoneAsync(OwnSoftPhoneId) : Task.CompletedTask);
    }

    protected override void OnDisconnect()
    {
        base.OnDisconnect();
        ClearCache();
    }

    #endregion UciService
        
    #region Private Methods
        
    private async Task SetPhoneSettingsAsync()
    {
        var phoneIds = await GetPhoneInfosAsync();
        var primaryPhoneId = await GetPrimaryPhoneIdAsync();
            
        _phoneIds.Edit(innerList =>
        {
            innerList.Clear();
            innerList.AddRange(phoneIds);
        });

        await SetPrimaryPhoneAsync(primaryPhoneId);
    }

    private async Task SetPrimaryPhoneAsync(string? primaryPhoneId)
    {
        Logger.Trace($"{primaryPhoneId}");
        _primaryPhone = primaryPhoneId;
        // _primaryPhone is written first; subscribers are then notified on the thread pool rather
        // than on the caller's thread.
        await Task.Run(() => _primaryPhoneChanged.OnNext(primaryPhoneId) );
    }

    private async Task RegisterSipPhone()
    {
        await Task.Run(() =>
        {
            try
            {
                // The same identifier, the codec list "g722,alaw,ulaw,h264,opus" and NAT type YES
                // are sent on every registration.
                var sipSettings = new SoftPhoneSetting("163C00A2-C2F1-4FFE-9474-49283C379852");
                        
                sipSettings.setCodecs("g722,alaw,ulaw,h264,opus");
                sipSettings.setNatType(SoftPhoneNatType.YES);

                Logger.Info("");
                // Raised before the request, so an echo event that arrives while registerSipPhone
                // is still running is counted as our own.
                Interlocked.Increment(ref _pendingOwnSoftPhoneRegistrations);
                var config = Requests?.registerSipPhone(sipSettings);

                // Config fields stay null when no config came back, and the port then falls back
                // to 5060.
                var uciSoftPhoneConfig = new UciSoftPhoneConfiguration
                {
                    NetworkHost = UciConnectionService!.NetworkHost,
                    SipUserId = config?.getSipUserId(),
                    SipPassword = config?.getSipPassword(),
                    SipRealm = config?.getRealm(),
                    SipPort = config?.getSipPort() ?? 5060
                };

                // Save the id in the format 'SIP/username'
                OwnSoftPhoneId = $"SIP/{uciSoftPhoneConfig.SipUserId}";

                EventService?.Enqueue(new UciSoftPhoneConfigurationEvent(uciSoftPhoneConfig));
            }
            catch (Exception ex)
            {
                // Undoes the increment above, so a failed registration does not leave an expected
                // echo counted.
                Interlocked.Decrement(ref _pendingOwnSoftPhoneRegistrations);
                Logger.Error(ex);
            }
        });
    }

    private bool IsPhoneSoftPhone(string? phoneId)
    {
        // For example, "abc.WinClient" gives true, while null, empty or ids without ".WinClient"
        // give false.
        return !string.IsNullOrEmpty(phoneId) && phoneId!.Contains(".WinClient");
    }

    private void ClearCache()
    {
        _phoneIds.Clear();
        // Pushes null so current and later subscribers of the replay subject see that no primary
        // phone is known.
        _primaryPhoneChanged.OnNext(null);
    }

    #endregion Private Methods

}
