using System.Threading.Tasks;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public partial class CYTERENNEONApi : IApiAccessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CYTERENNEONApi"/> class using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        public CYTERENNEONApi(Configuration configuration)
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
        /// Returns the PBX id and a token for the NEON launcher
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<NeonAuthentication> GetNeonAuthenticationAsync() => (await GetNeonAuthenticationAsyncWithHttpInfo()).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<NeonAuthentication>> GetNeonAuthenticationAsyncWithHttpInfo()
        {
            var request = new RestRequest("/neon/authentication", Method.Get);
            return Configuration.ApiClient.CallApiAsync<NeonAuthentication>(request, "GetNeonAuthentication", ExceptionFactory);
        }
    }
}
