using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IConferencesApi : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Deletes the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns></returns>
        void DeleteManagedConference (int? userId, int? conferenceId);

        /// <summary>
        /// Deletes the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DeleteManagedConferenceWithHttpInfo (int? userId, int? conferenceId);
        /// <summary>
        /// Returns the logged in user&#x27;s conference configuration settings. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ConferenceConfiguration</returns>
        ConferenceConfiguration GetConferenceConfiguration ();

        /// <summary>
        /// Returns the logged in user&#x27;s conference configuration settings. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of ConferenceConfiguration</returns>
        ApiResponse<ConferenceConfiguration> GetConferenceConfigurationWithHttpInfo ();
        /// <summary>
        /// Returns the system default settings for the specified locale. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="locale"> (optional)</param>
        /// <returns>ConferenceConfigurationTexts</returns>
        ConferenceConfigurationTexts GetDefaultTexts (string locale = null);

        /// <summary>
        /// Returns the system default settings for the specified locale. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="locale"> (optional)</param>
        /// <returns>ApiResponse of ConferenceConfigurationTexts</returns>
        ApiResponse<ConferenceConfigurationTexts> GetDefaultTextsWithHttpInfo (string locale = null);
        /// <summary>
        /// Returns the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>ManagedConference</returns>
        ManagedConference GetManagedConference (int? userId, int? conferenceId);

        /// <summary>
        /// Returns the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>ApiResponse of ManagedConference</returns>
        ApiResponse<ManagedConference> GetManagedConferenceWithHttpInfo (int? userId, int? conferenceId);
        /// <summary>
        /// Returns the logged in user&#x27;s list of managed conference summaries. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>List&lt;ManagedConferenceSummary&gt;</returns>
        List<ManagedConferenceSummary> GetManagedConferenceList (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);

        /// <summary>
        /// Returns the logged in user&#x27;s list of managed conference summaries. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>ApiResponse of List&lt;ManagedConferenceSummary&gt;</returns>
        ApiResponse<List<ManagedConferenceSummary>> GetManagedConferenceListWithHttpInfo (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        /// <summary>
        /// Adds a new managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conference">Settings of the new managed conference</param>
        /// <returns></returns>
        void PostManagedConference (int? userId, ManagedConference conference);

        /// <summary>
        /// Adds a new managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conference">Settings of the new managed conference</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PostManagedConferenceWithHttpInfo (int? userId, ManagedConference conference);
        /// <summary>
        /// Sets the logged in user&#x27;s conference configuration settings. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceConfiguration"></param>
        /// <returns></returns>
        void PutConferenceConfiguration (int? userId, ConferenceConfiguration conferenceConfiguration);

        /// <summary>
        /// Sets the logged in user&#x27;s conference configuration settings. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceConfiguration"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PutConferenceConfigurationWithHttpInfo (int? userId, ConferenceConfiguration conferenceConfiguration);
        /// <summary>
        /// Overrides the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <param name="conference"></param>
        /// <returns></returns>
        void PutManagedConference (int? userId, int? conferenceId, ManagedConference conference);

        /// <summary>
        /// Overrides the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <param name="conference"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PutManagedConferenceWithHttpInfo (int? userId, int? conferenceId, ManagedConference conference);
        /// <summary>
        /// Starts the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <param name="phoneName">Name of the phone which has to be used to start the conference (optional)</param>
        /// <returns></returns>
        void StartManagedConference (int? userId, int? conferenceId, string phoneName = null);

        /// <summary>
        /// Starts the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <param name="phoneName">Name of the phone which has to be used to start the conference (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> StartManagedConferenceWithHttpInfo (int? userId, int? conferenceId, string phoneName = null);
        #endregion Synchronous Operations
        #region Asynchronous Operations
        /// <summary>
        /// Deletes the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DeleteManagedConferenceAsync (int? userId, int? conferenceId);

        /// <summary>
        /// Deletes the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DeleteManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId);
        /// <summary>
        /// Returns the logged in user&#x27;s conference configuration settings. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ConferenceConfiguration</returns>
        System.Threading.Tasks.Task<ConferenceConfiguration> GetConferenceConfigurationAsync ();

        /// <summary>
        /// Returns the logged in user&#x27;s conference configuration settings. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (ConferenceConfiguration)</returns>
        System.Threading.Tasks.Task<ApiResponse<ConferenceConfiguration>> GetConferenceConfigurationAsyncWithHttpInfo ();
        /// <summary>
        /// Returns the system default settings for the specified locale. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="locale"> (optional)</param>
        /// <returns>Task of ConferenceConfigurationTexts</returns>
        System.Threading.Tasks.Task<ConferenceConfigurationTexts> GetDefaultTextsAsync (string locale = null);

        /// <summary>
        /// Returns the system default settings for the specified locale. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="locale"> (optional)</param>
        /// <returns>Task of ApiResponse (ConferenceConfigurationTexts)</returns>
        System.Threading.Tasks.Task<ApiResponse<ConferenceConfigurationTexts>> GetDefaultTextsAsyncWithHttpInfo (string locale = null);
        /// <summary>
        /// Returns the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>Task of ManagedConference</returns>
        System.Threading.Tasks.Task<ManagedConference> GetManagedConferenceAsync (int? userId, int? conferenceId);

        /// <summary>
        /// Returns the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>Task of ApiResponse (ManagedConference)</returns>
        System.Threading.Tasks.Task<ApiResponse<ManagedConference>> GetManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId);
        /// <summary>
        /// Returns the logged in user&#x27;s list of managed conference summaries. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>Task of List&lt;ManagedConferenceSummary&gt;</returns>
        System.Threading.Tasks.Task<List<ManagedConferenceSummary>> GetManagedConferenceListAsync (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);

        /// <summary>
        /// Returns the logged in user&#x27;s list of managed conference summaries. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>Task of ApiResponse (List&lt;ManagedConferenceSummary&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<ManagedConferenceSummary>>> GetManagedConferenceListAsyncWithHttpInfo (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        /// <summary>
        /// Adds a new managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conference">Settings of the new managed conference</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PostManagedConferenceAsync (int? userId, ManagedConference conference);

        /// <summary>
        /// Adds a new managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conference">Settings of the new managed conference</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PostManagedConferenceAsyncWithHttpInfo (int? userId, ManagedConference conference);
        /// <summary>
        /// Sets the logged in user&#x27;s conference configuration settings. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceConfiguration"></param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PutConferenceConfigurationAsync (int? userId, ConferenceConfiguration conferenceConfiguration);

        /// <summary>
        /// Sets the logged in user&#x27;s conference configuration settings. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceConfiguration"></param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PutConferenceConfigurationAsyncWithHttpInfo (int? userId, ConferenceConfiguration conferenceConfiguration);
        /// <summary>
        /// Overrides the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <param name="conference"></param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PutManagedConferenceAsync (int? userId, int? conferenceId, ManagedConference conference);

        /// <summary>
        /// Overrides the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <param name="conference"></param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PutManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId, ManagedConference conference);
        /// <summary>
        /// Starts the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <param name="phoneName">Name of the phone which has to be used to start the conference (optional)</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task StartManagedConferenceAsync (int? userId, int? conferenceId, string phoneName = null);

        /// <summary>
        /// Starts the specified managed conference. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <param name="phoneName">Name of the phone which has to be used to start the conference (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> StartManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId, string phoneName = null);
        #endregion Asynchronous Operations
    }
}
