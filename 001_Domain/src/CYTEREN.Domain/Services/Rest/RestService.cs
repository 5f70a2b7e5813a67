/*
 * Base class for the REST services. Each subclass gets one generated API client of type TApi,
 * built from the Configuration carried by a LoggedIn RestConnectionStateEvent and cleared on
 * LoggedOut or Undefined. Subclasses send requests through ExecuteApiRequestAsync, which waits up
 * to about ten seconds for the client and runs the request. After a 401 on the first attempt, it
 * asks IRestLoginService to reconnect and tries once more. OnRestApiConnected and
 * OnRestApiDisconnected let subclasses react when the client appears or is cleared.
 */
using System;
using System.Collections.Generic;
using global::System.Threading.Tasks;
using IO.Swagger.Client;
using NLog;
using Splat;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Services.Rest
{
	public abstract class RestService<TApi> : IEventReceiver where TApi :IApiAccessor
	{
		#region Variables

		private readonly IRestLoginService _restLoginService;

		#endregion Variables

		#region Properties

		/// <summary>
		/// Fetched from NLogConfigurator on every access rather than stored.
		/// </summary>
		protected static Logger Logger => NLogConfigurator.GetLogger4CurrentClass(typeof(TApi));

		private bool IsApiConnected => Api != null;

		protected TApi Api { get; private set; }

		#endregion Properties

		#region Construction

		protected RestService(IRestLoginService restLoginService = null, IEventService eventService = null)
		{
			_restLoginService = restLoginService ?? Locator.Current.GetService<IRestLoginService>();

			if (eventService == null)
				eventService = Locator.Current.GetService<IEventService>();

			eventService?.Register(this);
		}

		#endregion Construction

		#region Abstract

		protected abstract void OnRestApiConnected();

		protected abstract void OnRestApiDisconnected();

		#endregion Abstract

		#region IEventReceiver implementation

		public List<EventTypeFilter> EventTypeFilters { get; } = new List<EventTypeFilter>
		{
			EventTypeFilter.ConnectionEvents
		};

		public List<EventType> EventTypes { get; } = new List<EventType>
		{
			EventType.RestConnectionStateEvent
		};

		public Task OnEventReceived(EventBase eventBase)
		{
			if (eventBase.EventType == EventType.RestConnectionStateEvent)
				HandleRestConnection((RestConnectionStateEvent)eventBase);

			return Task.CompletedTask;
		}

		public void CleanUpData(bool userChanged)
		{

		}
		#endregion IEventReceiver implementation

		#region Implementation

		private void HandleRestConnection(RestConnectionStateEvent restConnectionStateEvent)
		{
			Logger.Trace($"{restConnectionStateEvent.ConnectionState}");

			// RestConnectionStateFailed has no case, so a failed login leaves any existing client
			// in place.
			switch (restConnectionStateEvent.ConnectionState)
			{
				case RestConnectionState.RestConnectionStateUndefined:
				case RestConnectionState.RestConnectionStateLoggedOut:
					DisconnectApi();
					break;
				case RestConnectionState.RestConnectionStateLoggedIn:
					ConnectApi(restConnectionStateEvent.Configuration);
					break;
			}
		}

		/// <summary>
		/// A timeout while waiting is only logged. The loop then finds Api null and ends, so the
		/// caller gets no error.
		/// </summary>
		protected async global::System.Threading.Tasks.Task ExecuteApiRequestAsync(Func<Task> apiRequest)
		{
			try
			{
				await WaitForApiConnectedAsync();
			}
			catch (Exception exc)
			{
				Logger.Error(exc);
			}

			var counterRetry = 0;

			// Makes at most two attempts, because ReconnectOnSessionTimeout only allows a retry
			// after the first attempt. Any exception other than ApiException propagates to the
			// caller.
			while (counterRetry < 2)
			{
				try
				{
					if (Api == null)
						break;

					await apiRequest();
					break;
				}
				catch (ApiException apiException)
				{
					if (!await ReconnectOnSessionTimeout(apiException, counterRetry))
						break;
				}

				counterRetry++;
			}
		}

		protected async Task<T> ExecuteApiRequestAsync<T>(Func<Task<T>> apiRequest)
		{
			try
			{
				await WaitForApiConnectedAsync();
			}
			catch (Exception exc)
			{
				Logger.Error(exc);
				return default;
			}

			var counterRetry = 0;

			while (counterRetry < 2)
			{
				try
				{
					if (Api == null)
						break;

					return await apiRequest();
				}
				catch (ApiException apiException)
				{
					if (!await ReconnectOnSessionTimeout(apiException, counterRetry))
						break;
				}

				counterRetry++;
			}

			return default;
		}

		private void ConnectApi(Configuration configuration)
		{
			if (configuration == null)
				return;

			try
			{
				Logger.Trace("");
				// Requires TApi to have a constructor that takes a Configuration. If creation
				// fails, the error is logged and Api stays unset. An existing client is kept, so a
				// repeated LoggedIn event does not rebuild it.
				Api ??= (TApi)Activator.CreateInstance(typeof(TApi), configuration);
				OnRestApiConnected();
			}
			catch (Exception exc)
			{
				Logger.Error(exc);
			}
		}

		private void DisconnectApi()
		{
			Api = default;
			OnRestApiDisconnected();
		}

		/// <summary>
		/// Polls 100 times with a 100 ms delay, so a missing login is reported by an exception
		/// after roughly ten seconds.
		/// </summary>
		private async Task WaitForApiConnectedAsync()
		{
			if (IsApiConnected)
				return;

			var start = DateTime.Now;

			for (var iTry = 0; iTry < 100; iTry++)
			{
				await Task.Delay(100);

				if (IsApiConnected)
					return;
			}

			Logger.Error($"Waited for REST login: {DateTime.Now - start}, connection with the Rest-Api is not established.");
			throw new Exception("Connection with the Rest-Api is not established");
		}

		private async Task<bool> ReconnectOnSessionTimeout(ApiException apiException, int counterRetry)
		{
			var errorCode = apiException.ErrorCode;

			// Only a 401 on the first attempt triggers a reconnect. For example, a 401 on attempt
			// 0 followed by a successful TryReconnectAsync returns true and the loop retries,
			// while a second 401 or any other code returns false and ends the loop.
			if (counterRetry != 0)
				return false;

			if (errorCode != 401)
				return false;

			Logger.Info("Session timed out. Login again.");
			var success = await _restLoginService.TryReconnectAsync();

			if (success)
				Logger.Info("Login successful.");

			return success;
		}
		#endregion Implementation

	}
}
