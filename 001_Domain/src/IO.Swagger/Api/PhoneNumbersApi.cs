using System.Threading.Tasks;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public partial class PhoneNumbersApi : IApiAccessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PhoneNumbersApi"/> class using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        public PhoneNumbersApi(Configuration configuration)
        {
            Configuration = configuration;
            ExceptionFactory = Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        public Configuration Configuration { get; set; }

        /// <summary>
        /// Gets or sets what turns a failed response into an exception
        /// </summary>
        public ExceptionFactory ExceptionFactory { get; set; }

        /// <summary>
        /// Returns the phone number
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<PhoneNumber> GetPhoneNumberAsync(int? phoneNumberId) => (await GetPhoneNumberAsyncWithHttpInfo(phoneNumberId)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<PhoneNumber>> GetPhoneNumberAsyncWithHttpInfo(int? phoneNumberId)
        {
            var request = new RestRequest("/phonenumbers/{phoneNumberId}", Method.Get)
                .AddUrlSegment("phoneNumberId", ApiClient.ParameterToString(phoneNumberId));
            return Configuration.ApiClient.CallApiAsync<PhoneNumber>(request, "GetPhoneNumber", ExceptionFactory);
        }

        /// <summary>
        /// Returns the phone number settings of the user
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<PhoneNumberConfig> GetPhoneNumberConfigAsync(int? userId) => (await GetPhoneNumberConfigAsyncWithHttpInfo(userId)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<PhoneNumberConfig>> GetPhoneNumberConfigAsyncWithHttpInfo(int? userId)
        {
            var request = new RestRequest("/users/{userId}/phonenumberconfig", Method.Get)
                .AddUrlSegment("userId", ApiClient.ParameterToString(userId));
            return Configuration.ApiClient.CallApiAsync<PhoneNumberConfig>(request, "GetPhoneNumberConfig", ExceptionFactory);
        }
    }
}
