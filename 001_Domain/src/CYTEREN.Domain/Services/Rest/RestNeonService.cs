/*
 * Exposes the REST backend's NEON authentication lookup. The call goes through the base class, so
 * it waits for the shared login and retries once after a session timeout.
 */
using IO.Swagger.Model;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using System.Threading.Tasks;

namespace CYTEREN.Domain.Services.Rest
{
	public class RestNeonService : RestService<IO.Swagger.Api.CYTERENNEONApi>, IRestNeonService
	{
		#region Construction

		public RestNeonService(IRestLoginService restLoginService = null, IEventService eventService = null) : base(restLoginService, eventService)
		{
		}

		#endregion Construction

		#region IRestService implementation

		protected override void OnRestApiConnected()
		{
		}

		protected override void OnRestApiDisconnected()
		{
		}

		#endregion IRestService implementation

		#region Implementation

		/// <summary>
		/// Returns null when no client becomes available, or when the request throws an
		/// ApiException that a single reconnect does not cure.
		/// </summary>
		public async Task<NeonAuthentication> GetNeonAuthenticationAsync()
		{
			var neonAuthentication = await ExecuteApiRequestAsync(async () => await Api.GetNeonAuthenticationAsync());

			return neonAuthentication;
		}

		#endregion Implementation
	}
}
