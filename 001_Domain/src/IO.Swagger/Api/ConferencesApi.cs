using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// (the operations of IConferencesApi that the client calls)
    /// </summary>
    public partial class ConferencesApi : IApiAccessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConferencesApi"/> class using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        public ConferencesApi(Configuration configuration)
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
        /// Deletes the specified managed conference.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task DeleteManagedConferenceAsync(int? userId, int? conferenceId) => DeleteManagedConferenceAsyncWithHttpInfo(userId, conferenceId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> DeleteManagedConferenceAsyncWithHttpInfo(int? userId, int? conferenceId)
        {
            var request = ConferenceRequest("/users/{userId}/conferences/{conferenceId}", Method.Delete, userId, conferenceId);
            return Configuration.ApiClient.CallApiAsync<object>(request, "DeleteManagedConference", ExceptionFactory);
        }

        /// <summary>
        /// Returns the logged in user&#x27;s conference configuration settings.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<ConferenceConfiguration> GetConferenceConfigurationAsync() => (await GetConferenceConfigurationAsyncWithHttpInfo()).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<ConferenceConfiguration>> GetConferenceConfigurationAsyncWithHttpInfo()
        {
            var request = new RestRequest("/conferences/configuration", Method.Get);
            return Configuration.ApiClient.CallApiAsync<ConferenceConfiguration>(request, "GetConferenceConfiguration", ExceptionFactory);
        }

        /// <summary>
        /// Returns the specified managed conference.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<ManagedConference> GetManagedConferenceAsync(int? userId, int? conferenceId) => (await GetManagedConferenceAsyncWithHttpInfo(userId, conferenceId)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<ManagedConference>> GetManagedConferenceAsyncWithHttpInfo(int? userId, int? conferenceId)
        {
            var request = ConferenceRequest("/users/{userId}/conferences/{conferenceId}", Method.Get, userId, conferenceId);
            return Configuration.ApiClient.CallApiAsync<ManagedConference>(request, "GetManagedConference", ExceptionFactory);
        }

        /// <summary>
        /// Returns a page of the user&#x27;s managed conferences.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<List<ManagedConferenceSummary>> GetManagedConferenceListAsync(int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
            => (await GetManagedConferenceListAsyncWithHttpInfo(userId, page, pagesize, sort, sortdirection)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<List<ManagedConferenceSummary>>> GetManagedConferenceListAsyncWithHttpInfo(int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
        {
            var request = ConferenceRequest("/users/{userId}/conferences", Method.Get, userId, null);
            ApiClient.AddQuery(request, "page", page);
            ApiClient.AddQuery(request, "pagesize", pagesize);
            ApiClient.AddQuery(request, "sort", sort);
            ApiClient.AddQuery(request, "sortdirection", sortdirection);
            return Configuration.ApiClient.CallApiAsync<List<ManagedConferenceSummary>>(request, "GetManagedConferenceList", ExceptionFactory);
        }

        /// <summary>
        /// Creates a managed conference.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task PostManagedConferenceAsync(int? userId, ManagedConference conference) => PostManagedConferenceAsyncWithHttpInfo(userId, conference);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> PostManagedConferenceAsyncWithHttpInfo(int? userId, ManagedConference conference)
        {
            var request = ApiClient.AddJson(ConferenceRequest("/users/{userId}/conferences", Method.Post, userId, null), conference);
            return Configuration.ApiClient.CallApiAsync<object>(request, "PostManagedConference", ExceptionFactory);
        }

        /// <summary>
        /// Modifies the specified managed conference.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task PutManagedConferenceAsync(int? userId, int? conferenceId, ManagedConference conference) => PutManagedConferenceAsyncWithHttpInfo(userId, conferenceId, conference);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> PutManagedConferenceAsyncWithHttpInfo(int? userId, int? conferenceId, ManagedConference conference)
        {
            var request = ApiClient.AddJson(ConferenceRequest("/users/{userId}/conferences/{conferenceId}", Method.Put, userId, conferenceId), conference);
            return Configuration.ApiClient.CallApiAsync<object>(request, "PutManagedConference", ExceptionFactory);
        }

        /// <summary>
        /// Starts the specified managed conference (without phone name: individual PIN start).
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task StartManagedConferenceAsync(int? userId, int? conferenceId, string phoneName = null) => StartManagedConferenceAsyncWithHttpInfo(userId, conferenceId, phoneName);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> StartManagedConferenceAsyncWithHttpInfo(int? userId, int? conferenceId, string phoneName = null)
        {
            var request = ConferenceRequest("/users/{userId}/conferences/{conferenceId}/start", Method.Post, userId, conferenceId);
            ApiClient.AddQuery(request, "phoneName", phoneName);
            return Configuration.ApiClient.CallApiAsync<object>(request, "StartManagedConference", ExceptionFactory);
        }

        private static RestRequest ConferenceRequest(string path, Method method, int? userId, int? conferenceId)
        {
            var request = new RestRequest(path, method).AddUrlSegment("userId", ApiClient.ParameterToString(userId));
            return conferenceId == null ? request : request.AddUrlSegment("conferenceId", ApiClient.ParameterToString(conferenceId));
        }
    }
}
