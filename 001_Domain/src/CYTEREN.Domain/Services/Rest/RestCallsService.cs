/*
 * Implements the call REST calls on the generated CallsApi by passing each request through the
 * base class's ExecuteApiRequestAsync. Requests with a result return it directly. Requests without
 * one are wrapped in an async lambda that awaits the API and returns true, so they fit the same
 * result-returning wrapper. The connect and disconnect hooks are empty, so no state here depends
 * on the connection.
 */
using IO.Swagger.Model;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CYTEREN.Domain.Services.Rest
{
	using Transcription = IO.Swagger.Model.Transcription;

	public class RestCallsService : RestService<IO.Swagger.Api.CallsApi>, IRestCallsService
	{
		#region Construction

		public RestCallsService(IRestLoginService restLoginService = null, IEventService eventService = null) : base(restLoginService, eventService)
		{
		}

		#endregion Construction

		#region IRestService implementation

		/// <summary>
		/// Nothing to set up when the API connects, nor to release when it disconnects.
		/// </summary>
		protected override void OnRestApiConnected()
		{
		}

		protected override void OnRestApiDisconnected()
		{
		}

		#endregion IRestService implementation

		#region Public

		public async Task SetCallDataAsync(string uciCallId, string key, string value)
		{
			// The true result only satisfies the wrapper's generic signature and is discarded.
			await ExecuteApiRequestAsync(async () =>
			{
				await Api.SetCallDataAsync(uciCallId, key, value);
				return true;
			});
		}

		public Task<Dictionary<string, string>> GetCallDataAsync(string uciCallId) =>
			ExecuteApiRequestAsync(() => Api.GetCallDataAsync(uciCallId));

		public Task<Transcription> StartTranscriptionAsync(string uciCallId) =>
			ExecuteApiRequestAsync(() => Api.StartTranscriptionAsync(uciCallId));

		public Task<Transcription> GetTranscriptionAsync(string sessionId) =>
			ExecuteApiRequestAsync(() => Api.GetTranscriptionAsync(sessionId));

		public Task<Transcription> SetTranscriptionStateAsync(string sessionId, string state) =>
			ExecuteApiRequestAsync(() => Api.SetTranscriptionStateAsync(sessionId, state));

		public Task<List<TranscriptionTask>> GetTranscriptionTasksAsync(string sessionId) =>
			ExecuteApiRequestAsync(() => Api.GetTranscriptionTasksAsync(sessionId));

		public async Task SetTranscriptionTaskCompletedAsync(string sessionId, string taskId, bool isCompleted)
		{
			await ExecuteApiRequestAsync(async () =>
			{
				await Api.SetTranscriptionTaskCompletedAsync(sessionId, taskId, isCompleted);
				return true;
			});
		}

		#endregion Public
	}
}
