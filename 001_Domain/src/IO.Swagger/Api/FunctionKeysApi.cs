using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// (the operations of IFunctionKeysApi that the client calls)
    /// </summary>
    public partial class FunctionKeysApi : IApiAccessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionKeysApi"/> class using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        public FunctionKeysApi(Configuration configuration)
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
        /// Returns the edit form of a function key.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<EditFunctionKey> GetEditFunctionKeyAsync(string fkSetId, string keyId, string actOnBehalfOf = default(string))
            => (await GetEditFunctionKeyAsyncWithHttpInfo(fkSetId, keyId, actOnBehalfOf)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<EditFunctionKey>> GetEditFunctionKeyAsyncWithHttpInfo(string fkSetId, string keyId, string actOnBehalfOf = default(string))
        {
            var request = SetRequest("/functionkeysets/{fkSetId}/functionkeys/{keyId}/edit", Method.Get, fkSetId, actOnBehalfOf)
                .AddUrlSegment("keyId", keyId);
            return Configuration.ApiClient.CallApiAsync<EditFunctionKey>(request, "GetEditFunctionKey", ExceptionFactory);
        }

        /// <summary>
        /// Returns the edit form of a new function key.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<EditFunctionKey> GetEditFunctionKeyDefaultsAsync() => (await GetEditFunctionKeyDefaultsAsyncWithHttpInfo()).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<EditFunctionKey>> GetEditFunctionKeyDefaultsAsyncWithHttpInfo()
        {
            var request = new RestRequest("/functionkeys/defaults", Method.Get);
            return Configuration.ApiClient.CallApiAsync<EditFunctionKey>(request, "GetEditFunctionKeyDefaults", ExceptionFactory);
        }

        /// <summary>
        /// Returns the function keys of the set.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<List<FunctionKey>> GetFunctionKeysAsync(string fkSetId, string actOnBehalfOf = default(string))
            => (await GetFunctionKeysAsyncWithHttpInfo(fkSetId, actOnBehalfOf)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<List<FunctionKey>>> GetFunctionKeysAsyncWithHttpInfo(string fkSetId, string actOnBehalfOf = default(string))
        {
            var request = SetRequest("/functionkeysets/{fkSetId}/functionkeys", Method.Get, fkSetId, actOnBehalfOf);
            return Configuration.ApiClient.CallApiAsync<List<FunctionKey>>(request, "GetFunctionKeys", ExceptionFactory);
        }

        /// <summary>
        /// Returns the ids of the phones the set is on.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<List<string>> GetPhonesForFunctionKeySetAsync(string fkSetId, string actOnBehalfOf = default(string))
            => (await GetPhonesForFunctionKeySetAsyncWithHttpInfo(fkSetId, actOnBehalfOf)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<List<string>>> GetPhonesForFunctionKeySetAsyncWithHttpInfo(string fkSetId, string actOnBehalfOf = default(string))
        {
            var request = SetRequest("/functionkeysets/{fkSetId}/phones", Method.Get, fkSetId, actOnBehalfOf);
            return Configuration.ApiClient.CallApiAsync<List<string>>(request, "GetPhonesForFunctionKeySet", ExceptionFactory);
        }

        /// <summary>
        /// Puts the set on the phone.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task PutFunctionKeySetOnPhoneAsync(string fkSetId, string phone, string actOnBehalfOf = default(string))
            => PutFunctionKeySetOnPhoneAsyncWithHttpInfo(fkSetId, phone, actOnBehalfOf);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> PutFunctionKeySetOnPhoneAsyncWithHttpInfo(string fkSetId, string phone, string actOnBehalfOf = default(string))
        {
            var request = SetRequest("/functionkeysets/{fkSetId}/phones/{phone}", Method.Put, fkSetId, actOnBehalfOf)
                .AddUrlSegment("phone", phone);
            return Configuration.ApiClient.CallApiAsync<object>(request, "PutFunctionKeySetOnPhone", ExceptionFactory);
        }

        /// <summary>
        /// Replaces the function keys of the set.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task UpdateFunctionKeySetAsync(string fkSetId, List<FunctionKey> functionKeys, string actOnBehalfOf = default(string))
            => UpdateFunctionKeySetAsyncWithHttpInfo(fkSetId, functionKeys, actOnBehalfOf);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> UpdateFunctionKeySetAsyncWithHttpInfo(string fkSetId, List<FunctionKey> functionKeys, string actOnBehalfOf = default(string))
        {
            var request = ApiClient.AddJson(SetRequest("/functionkeysets/{fkSetId}/functionkeys", Method.Put, fkSetId, actOnBehalfOf), functionKeys);
            return Configuration.ApiClient.CallApiAsync<object>(request, "UpdateFunctionKeySet", ExceptionFactory);
        }

        private static RestRequest SetRequest(string path, Method method, string fkSetId, string actOnBehalfOf)
        {
            var request = new RestRequest(path, method).AddUrlSegment("fkSetId", fkSetId);
            return ApiClient.AddQuery(request, "actOnBehalfOf", actOnBehalfOf);
        }
    }
}
