using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// (the operations of IUsersApi that the client calls)
    /// </summary>
    public partial class UsersApi : IApiAccessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UsersApi"/> class using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        public UsersApi(Configuration configuration)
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
        /// Returns the logged in user
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<User> UsersMeGetAsync() => (await UsersMeGetAsyncWithHttpInfo()).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<User>> UsersMeGetAsyncWithHttpInfo()
        {
            var request = new RestRequest("/users/me", Method.Get);
            return Configuration.ApiClient.CallApiAsync<User>(request, "UsersMeGet", ExceptionFactory);
        }

        /// <summary>
        /// Returns the user
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<User> GetUserAsync(int? userId) => (await GetUserAsyncWithHttpInfo(userId)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<User>> GetUserAsyncWithHttpInfo(int? userId)
        {
            var request = new RestRequest("/users/{userId}", Method.Get)
                .AddUrlSegment("userId", ApiClient.ParameterToString(userId));
            return Configuration.ApiClient.CallApiAsync<User>(request, "GetUser", ExceptionFactory);
        }

        /// <summary>
        /// Saves the user (with a password set: changes the password)
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task PutUserAsync(int? userId, User user, bool? applyStandardPermissions = null) => PutUserAsyncWithHttpInfo(userId, user, applyStandardPermissions);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> PutUserAsyncWithHttpInfo(int? userId, User user, bool? applyStandardPermissions = null)
        {
            var request = new RestRequest("/users/{userId}", Method.Put)
                .AddUrlSegment("userId", ApiClient.ParameterToString(userId));
            ApiClient.AddQuery(request, "applyStandardPermissions", applyStandardPermissions);
            return Configuration.ApiClient.CallApiAsync<object>(ApiClient.AddJson(request, user), "PutUser", ExceptionFactory);
        }

        /// <summary>
        /// Sets the avatar image of the user
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task PutAvatarAsync(byte[] image, int? userId) => PutAvatarAsyncWithHttpInfo(image, userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> PutAvatarAsyncWithHttpInfo(byte[] image, int? userId)
        {
            var request = new RestRequest("/users/{userId}/avatar", Method.Put)
                .AddUrlSegment("userId", ApiClient.ParameterToString(userId))
                .AddParameter(new BodyParameter("", image, "application/octet-stream", DataFormat.Binary));
            return Configuration.ApiClient.CallApiAsync<object>(request, "PutAvatar", ExceptionFactory);
        }

        /// <summary>
        /// Removes the avatar image of the user
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task DeleteAvatarAsync(int? userId) => DeleteAvatarAsyncWithHttpInfo(userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> DeleteAvatarAsyncWithHttpInfo(int? userId)
        {
            var request = new RestRequest("/users/{userId}/avatar", Method.Delete)
                .AddUrlSegment("userId", ApiClient.ParameterToString(userId));
            return Configuration.ApiClient.CallApiAsync<object>(request, "DeleteAvatar", ExceptionFactory);
        }

        /// <summary>
        /// Returns the phone numbers assigned to the user
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<List<PhoneNumberAssignment>> ListPhoneNumberAssignmentAsync(int? userId) => (await ListPhoneNumberAssignmentAsyncWithHttpInfo(userId)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<List<PhoneNumberAssignment>>> ListPhoneNumberAssignmentAsyncWithHttpInfo(int? userId)
        {
            var request = new RestRequest("/users/{userId}/phonenumbers", Method.Get)
                .AddUrlSegment("userId", ApiClient.ParameterToString(userId));
            return Configuration.ApiClient.CallApiAsync<List<PhoneNumberAssignment>>(request, "ListPhoneNumberAssignment", ExceptionFactory);
        }

        /// <summary>
        /// Returns the accounts
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<List<Account>> GetAccountsListAsync() => (await GetAccountsListAsyncWithHttpInfo()).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<List<Account>>> GetAccountsListAsyncWithHttpInfo()
        {
            var request = new RestRequest("/accounts", Method.Get);
            return Configuration.ApiClient.CallApiAsync<List<Account>>(request, "GetAccountsList", ExceptionFactory);
        }
    }
}
