/*
 * Connects the Office contact-card integration of the IM provider library to this program's phone,
 * chat, account and user-state services. The constructor registers the object as a COM object for
 * IUCOfficeIntegration. It also subscribes to user-state changes, which are passed on to the base
 * class as contact updates. Calls from Office arrive through the overrides. Opening a chat is
 * published on ShowRelatedChatChanged, group chats and calls go to the chat and phone services,
 * and a contact lookup builds a UcOfficeUser from account data and user state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Models.Uci.Account;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Models.Various;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using NLog;
using SolvaRia.IMProvider;
using SolvaRia.IMProvider.Interfaces;
using SolvaRia.IMProvider.Models;
using SolvaRia.Utils.Utils;
using CYTEREN.Utils;
using Splat;

namespace CYTEREN.Domain.Services.ImProvider;

public class ImProviderService : UcOfficeIntegration, IImProviderService, IDisposable
{
    private readonly Logger _logger;
    private readonly IPhoneService _phoneService;
    private readonly IChatService _chatService;
    private readonly IUciAccountService _uciAccountService;
    private readonly IUciUserStateService _uciUserStateService;

    public IObservable<string> ShowRelatedChatChanged => _showRelatedChatChanged.AsObservable();
    /// <summary>
    /// Replays the last jabber id, so a subscriber that attaches late still gets the requested
    /// chat.
    /// </summary>
    private readonly ISubject<string> _showRelatedChatChanged;
    
    public ImProviderService(string xmppDomain, string loginId, IPhoneService phoneService = null, IChatService chatService = null, IUciAccountService uciAccountService = null, IUciUserStateService uciUserStateService = null) : base(xmppDomain, loginId)
    {
        _logger = NLogConfigurator.GetLogger4CurrentClass();
        // Services not passed in are taken from the Splat locator.
        _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
        _chatService = chatService ?? Locator.Current.GetService<IChatService>();
        _uciAccountService = uciAccountService ?? Locator.Current.GetService<IUciAccountService>();
        _uciUserStateService = uciUserStateService ?? Locator.Current.GetService<IUciUserStateService>();
        _showRelatedChatChanged = new ReplaySubject<string>(1);
        
        // Registers this object under a fixed class id for the IUCOfficeIntegration interface.
        NativeUtils.RegisterComObject(this, Guid.Parse("42ADB043-9002-4F88-9A22-6B069870C494"), typeof(Microsoft.Office.Uc.IUCOfficeIntegration));
        // Every later user-state change updates the matching Office contact through
        // OnUciUserStateChanged.
        _uciUserStateService.UciUserStateChanged.Subscribe(OnUciUserStateChanged);
    }

    #region UcOfficeIntegration

    public override void ShowChatSession(string jabberId)
    {
        _showRelatedChatChanged.OnNext(jabberId);
    }

    public override async Task CreateMultiUserChatSessionAsync(string subject, List<string> jabberIds)
    {
        MultiUserChatSession temporaryMultiUserChat = 
            await _chatService.CreateTemporaryMultiUserChatAsync(subject);

        // If no chat was created, no one is invited.
        if (temporaryMultiUserChat == null)
        {
            return;
        }

        // Invitations run concurrently; the method ends when all of them have finished.
        await Task.WhenAll(jabberIds.Select(jabberId => temporaryMultiUserChat.InviteToMultiUserChatSessionAsync(jabberId)));
    }

    public override void PlaceCall(string phoneNumber)
    {
        TrackingUtils.TrackEvent(TrackedEvent.PLACE_CALL, "Source", "OutlookContactCard");
        _phoneService.PlaceCallWithPhone(phoneNumber, string.Empty, PhoneNumberSource.IsFromAddressbook, "");
    }

    public override async Task<IUcOfficeUser> SubscribeOfficeUserAsync(SearchType searchType, string searchValue)
    {
        // Only JID searches by jabber id; every other search type looks up by device number.
        UciUserDataSearchType uciUserDataSearchType = searchType == SearchType.JID
            ? UciUserDataSearchType.BY_JABBER_ID
            : UciUserDataSearchType.OUT_DEVICE_NO;

        UciUserData uciUsersData = await _uciAccountService.SearchAccountAsync(uciUserDataSearchType, searchValue);
        if (uciUsersData == null)
        {
            return null;
        }

        // Both the account and its state are needed; if either is missing, the caller gets null.
        var uciUserState = await _uciUserStateService.GetUciUserStateAsync(uciUsersData.AccountId, true);
        if (uciUserState == null)
        {
            return null;
        }

        // Id is the account id as text, which UnsubscribeOfficeUserAsync parses back; only the
        // internal phone is filled, the others are left empty.
        UcOfficeUser ucOfficeUser = new UcOfficeUser
        {
            Id = uciUsersData.AccountId.ToString(),
            JabberId = uciUsersData.JabberId,
            Name = uciUsersData.Name,
            Email = uciUsersData.Email,
            ChatPresenceMessage = uciUserState.ChatPresenceMessage,
            InternalPhone = uciUsersData.PhoneNumber,
            MobilePhone = string.Empty,
            Phone = string.Empty,
            Phone2 = string.Empty,
            HomePhone = string.Empty,
            DoNotDisturb = uciUserState.DoNotDisturb,
            TelephonyAvailability = ImProviderUtils.Convert(uciUserState.TelephonyState),
            ChatAvailability = ImProviderUtils.Convert(uciUserState.ChatPresence),
        };

        return ucOfficeUser;
    }

    public override async Task UnsubscribeOfficeUserAsync(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        try
        {
            // An id that isn't a number throws here; the error is logged and nothing is
            // unsubscribed.
            int accountId = int.Parse(id);
            await _uciUserStateService.UnsubscribeUserStatesByAccountIdAsync(new List<int> { accountId });
        }
        catch (Exception exp)
        {
            _logger.Error(exp);
        }
    }

    #endregion

    #region UciUser

    private void OnUciUserStateChanged(UciUserState uciUserState)
    {
        // Sends only the state fields, keyed by account id; name, email and jabber id are not set
        // in this update.
        base.UpdateUcOfficeContact(new UcOfficeUser {
            Id = uciUserState.AccountId.ToString(),
            ChatPresenceMessage = uciUserState.ChatPresenceMessage,
            MobilePhone = string.Empty,
            Phone = string.Empty,
            Phone2 = string.Empty,
            HomePhone = string.Empty,
            DoNotDisturb = uciUserState.DoNotDisturb,
            TelephonyAvailability = ImProviderUtils.Convert(uciUserState.TelephonyState),
            ChatAvailability = ImProviderUtils.Convert(uciUserState.ChatPresence)
        });
    }

    #endregion

    #region IImProviderService

    /// <summary>
    /// These explicit implementations pass IImProviderService calls on to the base class methods of
    /// the same name.
    /// </summary>
    Task IImProviderService.UpdateConnectionStateAsync(bool isConnected, bool isInstantMessagingEnabled, string loginId, string xmppDomain)
    {
        return base.UpdateConnectionStateAsync(isConnected, isInstantMessagingEnabled, loginId, xmppDomain);
    }

    void IImProviderService.UpdateUcOfficeContact(IUcOfficeUser ucOfficeUser)
    {
        base.UpdateUcOfficeContact(ucOfficeUser);
    }
    
    #endregion
}
