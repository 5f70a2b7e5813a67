/*
 * Disposable instant-messaging bridge. It takes the connection state, an enabled flag and optional
 * login id and XMPP domain in one async update, and takes a contact to refresh. It publishes a
 * string whenever a related chat should be shown.
 */
using SolvaRia.IMProvider.Interfaces;

namespace CYTEREN.Domain.Services.ImProvider;

public interface IImProviderService : IDisposable
{
    IObservable<string> ShowRelatedChatChanged { get; }

    Task UpdateConnectionStateAsync(bool isConnected, bool isInstantMessagingEnabled, string loginId = null, string xmppDomain = null);
    void UpdateUcOfficeContact(IUcOfficeUser ucOfficeUser);
}
