using System.Threading.Tasks;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public partial class LoginApi : ILoginApi
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginApi"/> class.
        /// </summary>
        /// <param name="basePath">The base path of the REST API</param>
        public LoginApi(string basePath)
        {
            Configuration = new Configuration(basePath);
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
        /// Returns a login object with a fresh nonce and the login type
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Login GetLogin() => GetLoginWithHttpInfo().Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public ApiResponse<Login> GetLoginWithHttpInfo() => GetLoginAsyncWithHttpInfo().GetAwaiter().GetResult();

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<Login> GetLoginAsync() => (await GetLoginAsyncWithHttpInfo()).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<Login>> GetLoginAsyncWithHttpInfo()
        {
            var request = new RestRequest("/login", Method.Get);
            return Configuration.ApiClient.CallApiAsync<Login>(request, "GetLogin", ExceptionFactory);
        }

        /// <summary>
        /// Logs in with the login object (nonce and secret) and returns the session token
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public AuthToken Login(Login login) => LoginWithHttpInfo(login).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public ApiResponse<AuthToken> LoginWithHttpInfo(Login login) => LoginAsyncWithHttpInfo(login).GetAwaiter().GetResult();

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<AuthToken> LoginAsync(Login login) => (await LoginAsyncWithHttpInfo(login)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<AuthToken>> LoginAsyncWithHttpInfo(Login login)
        {
            var request = ApiClient.AddJson(new RestRequest("/login", Method.Post), login);
            return Configuration.ApiClient.CallApiAsync<AuthToken>(request, "Login", ExceptionFactory);
        }

        /// <summary>
        /// Ends the session of the token
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public void Logout(string authToken) => LogoutWithHttpInfo(authToken);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public ApiResponse<object> LogoutWithHttpInfo(string authToken) => LogoutAsyncWithHttpInfo(authToken).GetAwaiter().GetResult();

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task LogoutAsync(string authToken) => LogoutAsyncWithHttpInfo(authToken);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> LogoutAsyncWithHttpInfo(string authToken)
        {
            var request = new RestRequest("/login", Method.Delete).AddHeader("authToken", authToken);
            return Configuration.ApiClient.CallApiAsync<object>(request, "Logout", ExceptionFactory);
        }
    }
}
