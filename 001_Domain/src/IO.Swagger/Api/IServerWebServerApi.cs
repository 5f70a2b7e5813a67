using System.Linq.Expressions;
using System.Threading.Tasks;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IServerWebServerApi : IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>HttpServiceInformationRest</returns>
        HttpServiceInformationRest GetHttpServiceInformation ();

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of HttpServiceInformationRest</returns>
        ApiResponse< HttpServiceInformationRest > GetHttpServiceInformationWithHttpInfo ();
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>HttpsServiceInformationRest</returns>
        HttpsServiceInformationRest GetHttpsServiceInformation ();

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of HttpsServiceInformationRest</returns>
        ApiResponse< HttpsServiceInformationRest > GetHttpsServiceInformationWithHttpInfo ();
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>HttpServiceInformationRest</returns>
        HttpServiceInformationRest SetHttpServiceInformation (HttpServiceInformationRest httpServerInformation);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of HttpServiceInformationRest</returns>
        ApiResponse< HttpServiceInformationRest > SetHttpServiceInformationWithHttpInfo (HttpServiceInformationRest httpServerInformation);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>HttpsServiceInformationRest</returns>
        HttpsServiceInformationRest SetHttpsServiceInformation (HttpsServiceInformationRest httpsServerInformation);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of HttpsServiceInformationRest</returns>
        ApiResponse< HttpsServiceInformationRest > SetHttpsServiceInformationWithHttpInfo (HttpsServiceInformationRest httpsServerInformation);
        #endregion Synchronous Operations
        #region Asynchronous Operations
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of HttpServiceInformationRest</returns>
        System.Threading.Tasks.Task<HttpServiceInformationRest> GetHttpServiceInformationAsync ();

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (HttpServiceInformationRest)</returns>
        System.Threading.Tasks.Task<ApiResponse<HttpServiceInformationRest>> GetHttpServiceInformationAsyncWithHttpInfo ();
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of HttpsServiceInformationRest</returns>
        System.Threading.Tasks.Task<HttpsServiceInformationRest> GetHttpsServiceInformationAsync ();

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (HttpsServiceInformationRest)</returns>
        System.Threading.Tasks.Task<ApiResponse<HttpsServiceInformationRest>> GetHttpsServiceInformationAsyncWithHttpInfo ();
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of HttpServiceInformationRest</returns>
        System.Threading.Tasks.Task<HttpServiceInformationRest> SetHttpServiceInformationAsync (HttpServiceInformationRest httpServerInformation);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (HttpServiceInformationRest)</returns>
        System.Threading.Tasks.Task<ApiResponse<HttpServiceInformationRest>> SetHttpServiceInformationAsyncWithHttpInfo (HttpServiceInformationRest httpServerInformation);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of HttpsServiceInformationRest</returns>
        System.Threading.Tasks.Task<HttpsServiceInformationRest> SetHttpsServiceInformationAsync (HttpsServiceInformationRest httpsServerInformation);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (HttpsServiceInformationRest)</returns>
        System.Threading.Tasks.Task<ApiResponse<HttpsServiceInformationRest>> SetHttpsServiceInformationAsyncWithHttpInfo (HttpsServiceInformationRest httpsServerInformation);
        #endregion Asynchronous Operations
    }
}
