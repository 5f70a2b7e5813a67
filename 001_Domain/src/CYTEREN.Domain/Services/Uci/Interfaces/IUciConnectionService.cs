/*
 * Owns the UCI session: login with settings or silently, logout with a user-changed flag, and
 * waiting for a target connection state within a time span. It exposes the proxy, host, ports,
 * protocol prefix, login id, server version and soft-phone flag. It also checks or requests
 * permissions and tests whether a Jabber id is the user's own.
 */
using de.cyteren.integration.uci.v30.client;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciConnectionService
{
	IObservable<bool> IsUciConnectedChanged { get; }
	UciProxy UciProxy { get; }
	UciConnectionState ConnectionState { get; }
	string NetworkHost { get; }
	string LoginId { get; }
	int UciPort { get; }
	bool IsActiveDirectoryLogin { get; }

	Version ServerVersion { get; }

	string ProtocolPrefix { get; }
	int WebPort { get; }
	bool SoftPhoneEnabled { get; }

	void Login(ConnectionSettings connectionSettings);
	/// <summary>
	/// Unlike Login, this reports its outcome as a bool.
	/// </summary>
	bool SilentLogin();
	void Logout(bool userChanged);
	Task<bool> WaitForUciConnectionState(UciConnectionState uciConnectionState, TimeSpan timeSpan);
    bool IsPermissionGranted(string permission);
    Task<bool> RequestPermissionIfRequiredAsync(string permission);
    bool IsOwnJabberId(string jabberId);
    Version GetServerVersion();
}
