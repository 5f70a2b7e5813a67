using System.Collections.Generic;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ICallServicesApi : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Returns the call information of the specified call service. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="serviceId"></param>
        /// <returns>CallService</returns>
        CallService GetCallService (int? serviceId);

        /// <summary>
        /// Returns the call information of the specified call service. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="serviceId"></param>
        /// <returns>ApiResponse of CallService</returns>
        ApiResponse<CallService> GetCallServiceWithHttpInfo (int? serviceId);
        /// <summary>
        /// Returns the call services of the current user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="type"> (optional)</param>
        /// <returns>List&lt;CallService&gt;</returns>
        List<CallService> GetCallServices (string type = null);

        /// <summary>
        /// Returns the call services of the current user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="type"> (optional)</param>
        /// <returns>ApiResponse of List&lt;CallService&gt;</returns>
        ApiResponse<List<CallService>> GetCallServicesWithHttpInfo (string type = null);
        #endregion Synchronous Operations
        #region Asynchronous Operations
        /// <summary>
        /// Returns the call information of the specified call service. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="serviceId"></param>
        /// <returns>Task of CallService</returns>
        System.Threading.Tasks.Task<CallService> GetCallServiceAsync (int? serviceId);

        /// <summary>
        /// Returns the call information of the specified call service. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="serviceId"></param>
        /// <returns>Task of ApiResponse (CallService)</returns>
        System.Threading.Tasks.Task<ApiResponse<CallService>> GetCallServiceAsyncWithHttpInfo (int? serviceId);
        /// <summary>
        /// Returns the call services of the current user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="type"> (optional)</param>
        /// <returns>Task of List&lt;CallService&gt;</returns>
        System.Threading.Tasks.Task<List<CallService>> GetCallServicesAsync (string type = null);

        /// <summary>
        /// Returns the call services of the current user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="type"> (optional)</param>
        /// <returns>Task of ApiResponse (List&lt;CallService&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<CallService>>> GetCallServicesAsyncWithHttpInfo (string type = null);
        #endregion Asynchronous Operations
    }
}
