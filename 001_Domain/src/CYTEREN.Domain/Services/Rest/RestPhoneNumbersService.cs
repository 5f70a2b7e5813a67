/*
 * Reads a user's phone-number configuration and single phone numbers from the REST backend. Each
 * call is wrapped in the base class's wait-and-retry helper.
 */
using IO.Swagger.Model;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using System.Threading.Tasks;

namespace CYTEREN.Domain.Services.Rest
{
	public class RestPhoneNumbersService : RestService<IO.Swagger.Api.PhoneNumbersApi>, IRestPhoneNumbersService
	{
		#region Construction

		public RestPhoneNumbersService(IRestLoginService restLoginService = null, IEventService eventService = null) : base(restLoginService, eventService)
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

		#region Public

		public async Task<PhoneNumberConfig> GetPhoneNumberConfigAsync(int userId)
		{
			// The lambda checks Api again and returns null when it is missing, which matches the
			// null the base helper returns when no client is available.
			return await ExecuteApiRequestAsync(async () =>
			{
				if (Api == null)
					return null;

				return await Api?.GetPhoneNumberConfigAsync(userId);
			});
		}

		public async Task<PhoneNumber> GetPhoneNumber(int phoneNumberId)
		{
			return await ExecuteApiRequestAsync(async () =>
			{
				if (Api == null)
					return null;

				return await Api?.GetPhoneNumberAsync(phoneNumberId);
			});
		}

		#endregion Public
	}
}
