/*
 * Owns the REST login session. A configuration event disconnects any existing session and then
 * logs in with the new base path and credentials, and a UCI logout or failure disconnects. Logging
 * in fetches a Login object, fills its Secret from the nonce and password, and posts it back for a
 * token, which becomes a default header. Results go out as RestConnectionStateEvents, which the
 * RestService subclasses use to create or drop their API clients. Those subclasses call
 * TryReconnectAsync after a 401.
 */
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using NLog;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;

namespace CYTEREN.Domain.Services.Rest
{
	public class RestLoginService : IRestLoginService, IEventReceiver
	{
		#region Variables

		private readonly Logger _logger;
		private readonly IEventService _eventService;
		/// <summary>
		/// Null until a configuration event creates it, and reset to null on logout or after a
		/// login that throws. TryReconnectAsync and GetAuthTokenAsync treat null as not connected.
		/// </summary>
		private ILoginApi _loginApi;
		private AuthToken _authToken;
		/// <summary>
		/// _lastLoginId and _lastPassword are only set after a login that produced a token, so
		/// TryReconnectAsync replays credentials that have already worked.
		/// </summary>
		private string _lastLoginId;
		private SecureString _lastPassword;

		#endregion Variables

		#region Construction

		public RestLoginService(IEventService eventService = null, string agentName = null)
		{
			_logger = NLogConfigurator.GetLogger4CurrentClass(agentName);

			_eventService = eventService ?? Locator.Current.GetService<IEventService>();
			_eventService?.Register(this);
		}

		#endregion Construction

		#region IEventReceiver implementation

		public List<EventTypeFilter> EventTypeFilters { get; } = new List<EventTypeFilter>();

		public List<EventType> EventTypes { get; } = new List<EventType>
		{
			EventType.UciConnectionStateEvent,
			EventType.RestHttpConfigurationEvent,
			EventType.InterruptUciConnectionEvent
		};

		public async Task OnEventReceived(EventBase eventBase)
		{
			switch (eventBase.EventType)
			{
				case EventType.UciConnectionStateEvent:
					await HandleUciConnectionStateEvent((UciConnectionStateEvent)eventBase);
					break;

				case EventType.RestHttpConfigurationEvent:
					await HandleRestHttpConfigurationEvent((RestHttpConfigurationEvent)eventBase);
					break;
			}
		}

		public void CleanUpData(bool userChanged)
		{
		}

		#endregion IEventReceiver implementation

		/// <summary>
		/// Called by RestService after a 401. It needs an existing LoginApi and stored credentials,
		/// and it drops the expired authToken header before logging in again so the new token can
		/// take its place.
		/// </summary>
		public async Task<bool> TryReconnectAsync()
		{
			if (_loginApi == null)
				return false;

			if (string.IsNullOrEmpty(_lastLoginId))
				return false;

			if (_lastPassword == null || _lastPassword.Length == 0)
				return false;

			_loginApi.Configuration.DefaultHeader.Remove("authToken");

			return await TryConnectAsync(_lastLoginId, _lastPassword);
		}

		/// <summary>
		/// Runs a complete login with the stored credentials on every call. It returns the fresh
		/// token, or null when the client is missing or the login fails.
		/// </summary>
		public async Task<string> GetAuthTokenAsync()
		{
			if (_loginApi == null)
				return null;
			return await TryConnectAsync(_lastLoginId, _lastPassword) ? _authToken?.Token : null;
		}

		#region Implementation
		private async Task HandleUciConnectionStateEvent(UciConnectionStateEvent uciConnectionStateEvent)
		{
			switch (uciConnectionStateEvent.ConnectionState)
			{
				// Any UCI logout or failure also ends the REST session. A UCI login changes
				// nothing here, since the REST login starts only from RestHttpConfigurationEvent.
				case UciConnectionState.ConnectionStateLoggedOut:
				case UciConnectionState.ConnectionStateFailed:
				case UciConnectionState.ConnectionStateFailedAuthentication:
					await DisconnectAsync();
					break;

				case UciConnectionState.ConnectionStateLoggedIn:
					break;
			}
		}

		private async Task HandleRestHttpConfigurationEvent(RestHttpConfigurationEvent restHttpConfigurationEvent)
		{
			// Disconnecting first clears _loginApi, so CreateApi builds a new client for the new
			// base path instead of reusing the old one.
			await DisconnectAsync();
			await ConnectAsync(restHttpConfigurationEvent.RestBasePath, restHttpConfigurationEvent.LoginId, restHttpConfigurationEvent.Password);
		}

		private async Task<bool> ConnectAsync(string restPath, string loginId, SecureString password)
		{
			_logger.Info($"{restPath}, {loginId}");

			CreateApi(restPath);
			return await TryConnectAsync(loginId, password);
		}

		/// <summary>
		/// Without a client, nothing is logged out and no event is sent. Otherwise the token header
		/// is dropped before the logout call, errors are only logged, and the token and client are
		/// cleared in every case. A LoggedOut event then makes the RestService subclasses drop
		/// their clients.
		/// </summary>
		private async Task DisconnectAsync()
		{
			if (_loginApi == null)
				return;

			try
			{
				if (!string.IsNullOrEmpty(_authToken?.Token))
				{
					_logger.Info("REST logout");

					if (_loginApi.Configuration.DefaultHeader.ContainsKey("authToken"))
						_loginApi.Configuration.DefaultHeader.Remove("authToken");

					await _loginApi.LogoutAsync(_authToken.Token);
				}
			}
			catch (Exception exc)
			{
				_logger.Error(exc);
			}
			finally
			{
				_authToken = null;
				_loginApi = null;
			}

			_eventService.Enqueue(new RestConnectionStateEvent(RestConnectionState.RestConnectionStateLoggedOut, false));
		}

		private void CreateApi(string restPath)
		{
			_loginApi ??= new LoginApi(restPath);
		}

		private async Task<bool> TryConnectAsync(string loginId, SecureString password)
		{
			Exception connectException = null;

			_loginApi.Configuration.AddDefaultHeader("X-Version", "2");
			_loginApi.Configuration.AddDefaultHeader("accept", "application/json");

			var success = false;
			try
			{
				_authToken = await GetAuthTokenAsync(loginId, password);

				_loginApi.Configuration.AddDefaultHeader("authToken", _authToken.Token);
				_loginApi.Configuration.ApiClient.RestClient.Options.FollowRedirects = true;

				success = !string.IsNullOrEmpty(_authToken.Token);
				if (success)
				{
					_logger.Info("REST login succeeded");

					_lastLoginId = loginId;
					_lastPassword = password;
				}
				else
					_logger.Warn("REST login failed, did not receive auth token");
			}
			catch (ApiException exc)
			{
				_logger.Error($"Could not login. Error: {exc.ErrorCode}, {exc.Message}, {exc.ErrorContent}");
				// Dropping the client after an exception makes TryReconnectAsync return false and
				// GetAuthTokenAsync return null until a new configuration event creates one.
				_loginApi = null;
				connectException = exc;
			}
			catch (Exception exc)
			{
				_logger.Error(exc, "Could not login.");
				_loginApi = null;
				connectException = exc;
			}

			SendConnectionResult(success, connectException);

			return success;
		}

		/// <summary>
		/// Makes two round trips. GetLoginAsync supplies the nonce and login type, and the secret
		/// is computed from the login id, nonce and password, in Active Directory form when the
		/// type says so. LoginAsync then trades the filled object for a token. A failure in either
		/// step is logged and the last exception is rethrown to TryConnectAsync.
		/// </summary>
		private async Task<AuthToken> GetAuthTokenAsync(string loginId, SecureString password)
		{
			Login login = null;
			Exception lastException = null;

			try
			{
				login = await _loginApi.GetLoginAsync();
			}
			catch (ApiException exc)
			{
				lastException = exc;
				_logger.Error($"Could not get login object. Error: {exc.ErrorCode}, {exc.Message}, {exc.ErrorContent}");
			}
			catch (Exception exc)
			{
				lastException = exc;
				_logger.Error(exc, "Could not get login object");
			}

			if (login == null)
				throw lastException ?? new Exception("Could not get login object");

			login.Secret = PasswordEncryption.GetRestSecret(loginId, login.Nonce, password, login.LoginType == Login.LoginTypeEnum.ActiveDirectory);
			try
			{
				return await _loginApi.LoginAsync(login);
			}
			catch (ApiException exc)
			{
				lastException = exc;
				_logger.Error($"Could not login. Error: {exc.ErrorCode}, {exc.Message}, {exc.ErrorContent}");
				_logger.Error($"Login: Nonce {login.Nonce}, type: {login.LoginType}");
			}
			catch (Exception exc)
			{
				lastException = exc;
				_logger.Error(exc, "Could not login");
				_logger.Error($"Login: Nonce {login.Nonce}, type: {login.LoginType}");
			}

			throw lastException;
		}

		/// <summary>
		/// Turns the login result into one of three events: LoggedIn carrying the client
		/// Configuration, LoggedOut when no token came back and nothing was thrown, or Failed with
		/// an error code and message.
		/// </summary>
		private void SendConnectionResult(bool isLoggedIn, Exception connectException)
		{
			if (isLoggedIn)
			{
				_logger.Info("Rest client connected");
				_eventService.Enqueue(new RestConnectionStateEvent(RestConnectionState.RestConnectionStateLoggedIn, true, _loginApi.Configuration));
				return;
			}

			if (connectException == null)
			{
				_eventService.Enqueue(new RestConnectionStateEvent(RestConnectionState.RestConnectionStateLoggedOut, false));
				return;
			}

			int errorCode;
			string errorContent;
			// An ApiException supplies its HTTP status and a message taken from its content. Any
			// other exception supplies its HResult and Message instead.
			if (connectException is ApiException apiException)
			{
				_logger.Error($"Could not login. Error: {apiException.ErrorCode}, {apiException.Message}, {apiException.ErrorContent}");
				errorCode = apiException.ErrorCode;
				errorContent = RestUtils.GetErrorMessageFromApiException(apiException);
			}
			else
			{
				_logger.Error(connectException, "Login failed.");
				errorCode = connectException.HResult;
				errorContent = connectException.Message;
			}

			_eventService.Enqueue(new RestConnectionStateEvent(RestConnectionState.RestConnectionStateFailed, false, errorCode, errorContent));

			// Time to interrupt the UCI connection process:
			if (errorCode != 400)
				return;

			// Only an error code of 400 reaches here. The event carries the error text and the
			// fixed code 10007.
			_eventService.Enqueue(new InterruptUciConnectionEvent(errorContent, 10007));
		}
		#endregion Implementation
	}
}
