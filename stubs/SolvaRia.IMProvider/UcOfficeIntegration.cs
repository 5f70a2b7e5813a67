// Stand-in for SolvaRia.IMProvider, the maker's Office instant-messaging provider: the object the client
// registers under Microsoft.Office.Uc.IUCOfficeIntegration so that Office shows its contacts' presence
// and can start chats and calls through it. Office is not attached: the connection state and the
// contacts the client reports are kept here, and Office's requests (the abstract members) only come
// when something raises them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Office.Uc;
using SolvaRia.IMProvider.Interfaces;
using SolvaRia.IMProvider.Models;

namespace SolvaRia.IMProvider;

public abstract class UcOfficeIntegration : IUCOfficeIntegration, IDisposable
{
    private readonly ConcurrentDictionary<string, IUcOfficeUser> _contacts = new();

    protected UcOfficeIntegration(string xmppDomain, string loginId)
    {
        XmppDomain = xmppDomain;
        LoginId = loginId;
    }

    public string XmppDomain { get; private set; }
    public string LoginId { get; private set; }
    public bool IsConnected { get; private set; }
    public bool IsInstantMessagingEnabled { get; private set; }

    public abstract void ShowChatSession(string jabberId);
    public abstract Task CreateMultiUserChatSessionAsync(string subject, List<string> jabberIds);
    public abstract void PlaceCall(string phoneNumber);
    public abstract Task<IUcOfficeUser> SubscribeOfficeUserAsync(SearchType searchType, string searchValue);
    public abstract Task UnsubscribeOfficeUserAsync(string id);

    public Task UpdateConnectionStateAsync(bool isConnected, bool isInstantMessagingEnabled, string loginId = null, string xmppDomain = null)
    {
        IsConnected = isConnected;
        IsInstantMessagingEnabled = isInstantMessagingEnabled;
        LoginId = loginId ?? LoginId;
        XmppDomain = xmppDomain ?? XmppDomain;
        return Task.CompletedTask;
    }

    public void UpdateUcOfficeContact(IUcOfficeUser ucOfficeUser)
    {
        _contacts[ucOfficeUser.Id] = ucOfficeUser;
    }

    public virtual void Dispose()
    {
        _contacts.Clear();
    }
}
