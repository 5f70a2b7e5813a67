/*
 * Exposes the REST backend's function-key operations to the domain. Each call to the generated
 * FunctionKeysApi goes through the base class's ExecuteApiRequestAsync, so it waits for the shared
 * login and retries once after a session timeout. When no client is available, calls that return
 * data yield null and the other calls return silently.
 */
using IO.Swagger.Model;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CYTEREN.Domain.Services.Rest
{
	public class RestFunctionKeysService : RestService<IO.Swagger.Api.FunctionKeysApi>, IRestFunctionKeysService
	{
		#region Construction

		public RestFunctionKeysService(IRestLoginService restLoginService = null, IEventService eventService = null) : base(restLoginService, eventService)
		{
		}

		#endregion Construction

		#region IRestService implementation

		/// <summary>
		/// Nothing extra is set up or torn down here, because the base class already creates and
		/// clears Api from connection events.
		/// </summary>
		protected override void OnRestApiConnected()
		{
		}

		protected override void OnRestApiDisconnected()
		{
		}

		#endregion IRestService implementation

		#region Implementation

		public async Task<List<FunctionKey>> GetFunctionKeysAsync()
		{
			var functionKeys = await ExecuteApiRequestAsync(async () => await Api.GetFunctionKeysAsync("0", string.Empty));

			return functionKeys;
		}

		public async Task<EditFunctionKey> GetFunctionKeyDefaultsAsync()
		{
			var editFunctionKey = await ExecuteApiRequestAsync(async () => await Api.GetEditFunctionKeyDefaultsAsync());

			return editFunctionKey;
		}

		public async Task<EditFunctionKey> GetEditFunctionKeyAsync(string keyId)
		{
			var editFunctionKey = await ExecuteApiRequestAsync(async () => await Api.GetEditFunctionKeyAsync("0", keyId));

			return editFunctionKey;
		}

		public async Task UpdateFunctionKeysAsync(List<FunctionKey> functionKeys)
		{
			// Uses the non-generic overload, so a missing connection or a failed reconnect ends
			// the call with no error and no result to check.
			await ExecuteApiRequestAsync(() => Api.UpdateFunctionKeySetAsync("0", functionKeys));
		}

		public async Task SynchronizeFunctionKeysWithPhoneAsync(string phoneId)
		{
			await ExecuteApiRequestAsync(() => Api.PutFunctionKeySetOnPhoneAsync("0", phoneId));
		}

		public async Task<List<string>> GetPhonesForFunctionKeySetAsync()
		{
			return await ExecuteApiRequestAsync(async () => await Api.GetPhonesForFunctionKeySetAsync("0"));
		}

		#endregion Implementation
	}
}
