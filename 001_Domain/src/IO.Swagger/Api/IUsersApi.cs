using System;
using System.Collections.Generic;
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
    public interface IUsersApi : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Assign the Phone to the User With PhoneAssignment
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void AssignPhone (int? userId, PhoneAssignment phoneAssignment);

        /// <summary>
        /// Assign the Phone to the User With PhoneAssignment
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AssignPhoneWithHttpInfo (int? userId, PhoneAssignment phoneAssignment);
        /// <summary>
        /// Assign the users phone numbers
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;PhoneNumberAssignment&gt;</returns>
        List<PhoneNumberAssignment> AssignPhoneNumber (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);

        /// <summary>
        /// Assign the users phone numbers
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;PhoneNumberAssignment&gt;</returns>
        ApiResponse<List<PhoneNumberAssignment>> AssignPhoneNumberWithHttpInfo (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void DeleteAvatar (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DeleteAvatarWithHttpInfo (int? userId);
        /// <summary>
        /// Delete the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void DeleteManagedConference (int? userId, int? conferenceId);

        /// <summary>
        /// Delete the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DeleteManagedConferenceWithHttpInfo (int? userId, int? conferenceId);
        /// <summary>
        /// Deletes the Phone Assignment With CallcenterAssignment
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void DeletePhoneAssignment (int? userId, int? phoneId);

        /// <summary>
        /// Deletes the Phone Assignment With CallcenterAssignment
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DeletePhoneAssignmentWithHttpInfo (int? userId, int? phoneId);
        /// <summary>
        /// Delete phonenumber for a museruser.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void DeletePhoneNumberAssignment (int? userId, int? phoneNumberId);

        /// <summary>
        /// Delete phonenumber for a museruser.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DeletePhoneNumberAssignmentWithHttpInfo (int? userId, int? phoneNumberId);
        /// <summary>
        /// Delete the users phone numbers
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void DeletePhoneNumberAssignments (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);

        /// <summary>
        /// Delete the users phone numbers
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DeletePhoneNumberAssignmentsWithHttpInfo (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void DeleteUser (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DeleteUserWithHttpInfo (int? userId);
        /// <summary>
        /// Returns a list of accounts that can be used for login
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;Account&gt;</returns>
        List<Account> GetAccountsList ();

        /// <summary>
        /// Returns a list of accounts that can be used for login
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;Account&gt;</returns>
        ApiResponse<List<Account>> GetAccountsListWithHttpInfo ();
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>byte[]</returns>
        byte[] GetAvatar (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of byte[]</returns>
        ApiResponse<byte[]> GetAvatarWithHttpInfo (int? userId);
        /// <summary>
        /// Returns the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ManagedConference</returns>
        ManagedConference GetManagedConference (int? userId, int? conferenceId);

        /// <summary>
        /// Returns the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of ManagedConference</returns>
        ApiResponse<ManagedConference> GetManagedConferenceWithHttpInfo (int? userId, int? conferenceId);
        /// <summary>
        /// Returns the list of Managed Conferences of given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="page"> (optional)</param>
        /// <param name="pagesize"> (optional)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>List&lt;ManagedConferenceSummary&gt;</returns>
        List<ManagedConferenceSummary> GetManagedConferenceList (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);

        /// <summary>
        /// Returns the list of Managed Conferences of given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="page"> (optional)</param>
        /// <param name="pagesize"> (optional)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>ApiResponse of List&lt;ManagedConferenceSummary&gt;</returns>
        ApiResponse<List<ManagedConferenceSummary>> GetManagedConferenceListWithHttpInfo (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        /// <summary>
        /// Returns the list of numbers that can be associated with the assigned phone
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;NumberForPhoneAssignment&gt;</returns>
        List<NumberForPhoneAssignment> GetNumbersForAssignedPhone (int? userId, int? phoneId);

        /// <summary>
        /// Returns the list of numbers that can be associated with the assigned phone
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;NumberForPhoneAssignment&gt;</returns>
        ApiResponse<List<NumberForPhoneAssignment>> GetNumbersForAssignedPhoneWithHttpInfo (int? userId, int? phoneId);
        /// <summary>
        /// Returns the PhoneAssignment for a spezified assigned phone.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>PhoneAssignment</returns>
        PhoneAssignment GetPhoneAssignment (int? userId, int? phoneId);

        /// <summary>
        /// Returns the PhoneAssignment for a spezified assigned phone.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of PhoneAssignment</returns>
        ApiResponse<PhoneAssignment> GetPhoneAssignmentWithHttpInfo (int? userId, int? phoneId);
        /// <summary>
        /// Returns the general phone config of the given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>PhoneConfig</returns>
        PhoneConfig GetPhoneConfig (int? userId);

        /// <summary>
        /// Returns the general phone config of the given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of PhoneConfig</returns>
        ApiResponse<PhoneConfig> GetPhoneConfigWithHttpInfo (int? userId);
        /// <summary>
        /// Gets the Phonenumber of a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>PhoneNumberAssignment</returns>
        PhoneNumberAssignment GetPhoneNumberAssignment (int? userId, int? phoneNumberId);

        /// <summary>
        /// Gets the Phonenumber of a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of PhoneNumberAssignment</returns>
        ApiResponse<PhoneNumberAssignment> GetPhoneNumberAssignmentWithHttpInfo (int? userId, int? phoneNumberId);
        /// <summary>
        /// Returns the general phone number config of the given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>PhoneNumberConfig</returns>
        PhoneNumberConfig GetPhoneNumberConfig (int? userId);

        /// <summary>
        /// Returns the general phone number config of the given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of PhoneNumberConfig</returns>
        ApiResponse<PhoneNumberConfig> GetPhoneNumberConfigWithHttpInfo (int? userId);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>User</returns>
        User GetUser (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of User</returns>
        ApiResponse<User> GetUserWithHttpInfo (int? userId);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;PermissionInfo&gt;</returns>
        List<PermissionInfo> GetUserPermissions (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;PermissionInfo&gt;</returns>
        ApiResponse<List<PermissionInfo>> GetUserPermissionsWithHttpInfo (int? userId);
        /// <summary>
        /// Returns list of Users configured on system
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="searchTerm"> (optional)</param>
        /// <returns>List&lt;User&gt;</returns>
        List<User> GetUsers (string searchTerm = null);

        /// <summary>
        /// Returns list of Users configured on system
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="searchTerm"> (optional)</param>
        /// <returns>ApiResponse of List&lt;User&gt;</returns>
        ApiResponse<List<User>> GetUsersWithHttpInfo (string searchTerm = null);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;User&gt;</returns>
        List<User> GetUsersWithPermission (int? permissionId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;User&gt;</returns>
        ApiResponse<List<User>> GetUsersWithPermissionWithHttpInfo (int? permissionId);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;PhoneAssignment&gt;</returns>
        List<PhoneAssignment> ListAssignedPhones (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;PhoneAssignment&gt;</returns>
        ApiResponse<List<PhoneAssignment>> ListAssignedPhonesWithHttpInfo (int? userId);
        /// <summary>
        /// Returns the list of phone numbers associated with the users assigned phones.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;PhoneNumberAssignment&gt;</returns>
        List<PhoneNumberAssignment> ListPhoneNumberAssignment (int? userId);

        /// <summary>
        /// Returns the list of phone numbers associated with the users assigned phones.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;PhoneNumberAssignment&gt;</returns>
        ApiResponse<List<PhoneNumberAssignment>> ListPhoneNumberAssignmentWithHttpInfo (int? userId);
        /// <summary>
        /// Register the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void PostManagedConference (int? userId, ManagedConference conference);

        /// <summary>
        /// Register the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PostManagedConferenceWithHttpInfo (int? userId, ManagedConference conference);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void PostUser (User user);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PostUserWithHttpInfo (User user);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void PutAvatar (byte[] image, int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PutAvatarWithHttpInfo (byte[] image, int? userId);
        /// <summary>
        /// Update the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void PutManagedConference (int? userId, int? conferenceId, ManagedConference conference);

        /// <summary>
        /// Update the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PutManagedConferenceWithHttpInfo (int? userId, int? conferenceId, ManagedConference conference);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void PutPhoneConfig (int? userId, PhoneConfig phoneConfig);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PutPhoneConfigWithHttpInfo (int? userId, PhoneConfig phoneConfig);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>PhoneNumberConfig</returns>
        PhoneNumberConfig PutPhoneNumberConfig (int? userId, PhoneNumberConfig phoneNumberConfig);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of PhoneNumberConfig</returns>
        ApiResponse<PhoneNumberConfig> PutPhoneNumberConfigWithHttpInfo (int? userId, PhoneNumberConfig phoneNumberConfig);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="applyStandardPermissions"> (optional)</param>
        void PutUser (int? userId, User user, bool? applyStandardPermissions = null);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="applyStandardPermissions"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PutUserWithHttpInfo (int? userId, User user, bool? applyStandardPermissions = null);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void PutUserPermissions (int? userId, List<int?> permissions);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PutUserPermissionsWithHttpInfo (int? userId, List<int?> permissions);
        /// <summary>
        /// Start the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="phoneName"> (optional)</param>
        void StartManagedConference (int? userId, int? conferenceId, string phoneName = null);

        /// <summary>
        /// Start the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="phoneName"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> StartManagedConferenceWithHttpInfo (int? userId, int? conferenceId, string phoneName = null);
        /// <summary>
        /// Updates all inside assignments at once
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void UpdateNumbersForAssignedPhones (List<NumberForPhoneAssignment> numberForPhoneAssignments, int? userId, int? phoneId);

        /// <summary>
        /// Updates all inside assignments at once
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UpdateNumbersForAssignedPhonesWithHttpInfo (List<NumberForPhoneAssignment> numberForPhoneAssignments, int? userId, int? phoneId);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void UpdatePermissionForUsers (List<int?> usersList, int? permissionId, bool? granted);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UpdatePermissionForUsersWithHttpInfo (List<int?> usersList, int? permissionId, bool? granted);
        /// <summary>
        /// Update the phone number assignment.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;PhoneNumberAssignment&gt;</returns>
        List<PhoneNumberAssignment> UpdatePhoneNumberAssignments (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);

        /// <summary>
        /// Update the phone number assignment.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;PhoneNumberAssignment&gt;</returns>
        ApiResponse<List<PhoneNumberAssignment>> UpdatePhoneNumberAssignmentsWithHttpInfo (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);
        /// <summary>
        /// Update the push notification setting
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        void UpdatePushNotification (PushChatNotificationSetting pushChatNotificationSetting, int? userId, int? phoneId);

        /// <summary>
        /// Update the push notification setting
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UpdatePushNotificationWithHttpInfo (PushChatNotificationSetting pushChatNotificationSetting, int? userId, int? phoneId);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>User</returns>
        User UsersMeGet ();

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of User</returns>
        ApiResponse<User> UsersMeGetWithHttpInfo ();
        #endregion Synchronous Operations
        #region Asynchronous Operations
        /// <summary>
        /// Assign the Phone to the User With PhoneAssignment
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AssignPhoneAsync (int? userId, PhoneAssignment phoneAssignment);

        /// <summary>
        /// Assign the Phone to the User With PhoneAssignment
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AssignPhoneAsyncWithHttpInfo (int? userId, PhoneAssignment phoneAssignment);
        /// <summary>
        /// Assign the users phone numbers
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;PhoneNumberAssignment&gt;</returns>
        System.Threading.Tasks.Task<List<PhoneNumberAssignment>> AssignPhoneNumberAsync (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);

        /// <summary>
        /// Assign the users phone numbers
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;PhoneNumberAssignment&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<PhoneNumberAssignment>>> AssignPhoneNumberAsyncWithHttpInfo (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DeleteAvatarAsync (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DeleteAvatarAsyncWithHttpInfo (int? userId);
        /// <summary>
        /// Delete the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DeleteManagedConferenceAsync (int? userId, int? conferenceId);

        /// <summary>
        /// Delete the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DeleteManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId);
        /// <summary>
        /// Deletes the Phone Assignment With CallcenterAssignment
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DeletePhoneAssignmentAsync (int? userId, int? phoneId);

        /// <summary>
        /// Deletes the Phone Assignment With CallcenterAssignment
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DeletePhoneAssignmentAsyncWithHttpInfo (int? userId, int? phoneId);
        /// <summary>
        /// Delete phonenumber for a museruser.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DeletePhoneNumberAssignmentAsync (int? userId, int? phoneNumberId);

        /// <summary>
        /// Delete phonenumber for a museruser.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DeletePhoneNumberAssignmentAsyncWithHttpInfo (int? userId, int? phoneNumberId);
        /// <summary>
        /// Delete the users phone numbers
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DeletePhoneNumberAssignmentsAsync (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);

        /// <summary>
        /// Delete the users phone numbers
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DeletePhoneNumberAssignmentsAsyncWithHttpInfo (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DeleteUserAsync (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DeleteUserAsyncWithHttpInfo (int? userId);
        /// <summary>
        /// Returns a list of accounts that can be used for login
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;Account&gt;</returns>
        System.Threading.Tasks.Task<List<Account>> GetAccountsListAsync ();

        /// <summary>
        /// Returns a list of accounts that can be used for login
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;Account&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Account>>> GetAccountsListAsyncWithHttpInfo ();
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of byte[]</returns>
        System.Threading.Tasks.Task<byte[]> GetAvatarAsync (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (byte[])</returns>
        System.Threading.Tasks.Task<ApiResponse<byte[]>> GetAvatarAsyncWithHttpInfo (int? userId);
        /// <summary>
        /// Returns the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ManagedConference</returns>
        System.Threading.Tasks.Task<ManagedConference> GetManagedConferenceAsync (int? userId, int? conferenceId);

        /// <summary>
        /// Returns the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (ManagedConference)</returns>
        System.Threading.Tasks.Task<ApiResponse<ManagedConference>> GetManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId);
        /// <summary>
        /// Returns the list of Managed Conferences of given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="page"> (optional)</param>
        /// <param name="pagesize"> (optional)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>Task of List&lt;ManagedConferenceSummary&gt;</returns>
        System.Threading.Tasks.Task<List<ManagedConferenceSummary>> GetManagedConferenceListAsync (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);

        /// <summary>
        /// Returns the list of Managed Conferences of given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="page"> (optional)</param>
        /// <param name="pagesize"> (optional)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>Task of ApiResponse (List&lt;ManagedConferenceSummary&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<ManagedConferenceSummary>>> GetManagedConferenceListAsyncWithHttpInfo (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        /// <summary>
        /// Returns the list of numbers that can be associated with the assigned phone
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;NumberForPhoneAssignment&gt;</returns>
        System.Threading.Tasks.Task<List<NumberForPhoneAssignment>> GetNumbersForAssignedPhoneAsync (int? userId, int? phoneId);

        /// <summary>
        /// Returns the list of numbers that can be associated with the assigned phone
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;NumberForPhoneAssignment&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<NumberForPhoneAssignment>>> GetNumbersForAssignedPhoneAsyncWithHttpInfo (int? userId, int? phoneId);
        /// <summary>
        /// Returns the PhoneAssignment for a spezified assigned phone.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of PhoneAssignment</returns>
        System.Threading.Tasks.Task<PhoneAssignment> GetPhoneAssignmentAsync (int? userId, int? phoneId);

        /// <summary>
        /// Returns the PhoneAssignment for a spezified assigned phone.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (PhoneAssignment)</returns>
        System.Threading.Tasks.Task<ApiResponse<PhoneAssignment>> GetPhoneAssignmentAsyncWithHttpInfo (int? userId, int? phoneId);
        /// <summary>
        /// Returns the general phone config of the given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of PhoneConfig</returns>
        System.Threading.Tasks.Task<PhoneConfig> GetPhoneConfigAsync (int? userId);

        /// <summary>
        /// Returns the general phone config of the given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (PhoneConfig)</returns>
        System.Threading.Tasks.Task<ApiResponse<PhoneConfig>> GetPhoneConfigAsyncWithHttpInfo (int? userId);
        /// <summary>
        /// Gets the Phonenumber of a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of PhoneNumberAssignment</returns>
        System.Threading.Tasks.Task<PhoneNumberAssignment> GetPhoneNumberAssignmentAsync (int? userId, int? phoneNumberId);

        /// <summary>
        /// Gets the Phonenumber of a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (PhoneNumberAssignment)</returns>
        System.Threading.Tasks.Task<ApiResponse<PhoneNumberAssignment>> GetPhoneNumberAssignmentAsyncWithHttpInfo (int? userId, int? phoneNumberId);
        /// <summary>
        /// Returns the general phone number config of the given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of PhoneNumberConfig</returns>
        System.Threading.Tasks.Task<PhoneNumberConfig> GetPhoneNumberConfigAsync (int? userId);

        /// <summary>
        /// Returns the general phone number config of the given userId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (PhoneNumberConfig)</returns>
        System.Threading.Tasks.Task<ApiResponse<PhoneNumberConfig>> GetPhoneNumberConfigAsyncWithHttpInfo (int? userId);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of User</returns>
        System.Threading.Tasks.Task<User> GetUserAsync (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (User)</returns>
        System.Threading.Tasks.Task<ApiResponse<User>> GetUserAsyncWithHttpInfo (int? userId);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;PermissionInfo&gt;</returns>
        System.Threading.Tasks.Task<List<PermissionInfo>> GetUserPermissionsAsync (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;PermissionInfo&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<PermissionInfo>>> GetUserPermissionsAsyncWithHttpInfo (int? userId);
        /// <summary>
        /// Returns list of Users configured on system
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="searchTerm"> (optional)</param>
        /// <returns>Task of List&lt;User&gt;</returns>
        System.Threading.Tasks.Task<List<User>> GetUsersAsync (string searchTerm = null);

        /// <summary>
        /// Returns list of Users configured on system
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="searchTerm"> (optional)</param>
        /// <returns>Task of ApiResponse (List&lt;User&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<User>>> GetUsersAsyncWithHttpInfo (string searchTerm = null);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;User&gt;</returns>
        System.Threading.Tasks.Task<List<User>> GetUsersWithPermissionAsync (int? permissionId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;User&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<User>>> GetUsersWithPermissionAsyncWithHttpInfo (int? permissionId);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;PhoneAssignment&gt;</returns>
        System.Threading.Tasks.Task<List<PhoneAssignment>> ListAssignedPhonesAsync (int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;PhoneAssignment&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<PhoneAssignment>>> ListAssignedPhonesAsyncWithHttpInfo (int? userId);
        /// <summary>
        /// Returns the list of phone numbers associated with the users assigned phones.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;PhoneNumberAssignment&gt;</returns>
        System.Threading.Tasks.Task<List<PhoneNumberAssignment>> ListPhoneNumberAssignmentAsync (int? userId);

        /// <summary>
        /// Returns the list of phone numbers associated with the users assigned phones.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;PhoneNumberAssignment&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<PhoneNumberAssignment>>> ListPhoneNumberAssignmentAsyncWithHttpInfo (int? userId);
        /// <summary>
        /// Register the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PostManagedConferenceAsync (int? userId, ManagedConference conference);

        /// <summary>
        /// Register the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PostManagedConferenceAsyncWithHttpInfo (int? userId, ManagedConference conference);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PostUserAsync (User user);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PostUserAsyncWithHttpInfo (User user);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PutAvatarAsync (byte[] image, int? userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PutAvatarAsyncWithHttpInfo (byte[] image, int? userId);
        /// <summary>
        /// Update the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PutManagedConferenceAsync (int? userId, int? conferenceId, ManagedConference conference);

        /// <summary>
        /// Update the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PutManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId, ManagedConference conference);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PutPhoneConfigAsync (int? userId, PhoneConfig phoneConfig);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PutPhoneConfigAsyncWithHttpInfo (int? userId, PhoneConfig phoneConfig);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of PhoneNumberConfig</returns>
        System.Threading.Tasks.Task<PhoneNumberConfig> PutPhoneNumberConfigAsync (int? userId, PhoneNumberConfig phoneNumberConfig);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (PhoneNumberConfig)</returns>
        System.Threading.Tasks.Task<ApiResponse<PhoneNumberConfig>> PutPhoneNumberConfigAsyncWithHttpInfo (int? userId, PhoneNumberConfig phoneNumberConfig);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="applyStandardPermissions"> (optional)</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PutUserAsync (int? userId, User user, bool? applyStandardPermissions = null);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="applyStandardPermissions"> (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PutUserAsyncWithHttpInfo (int? userId, User user, bool? applyStandardPermissions = null);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PutUserPermissionsAsync (int? userId, List<int?> permissions);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PutUserPermissionsAsyncWithHttpInfo (int? userId, List<int?> permissions);
        /// <summary>
        /// Start the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="phoneName"> (optional)</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task StartManagedConferenceAsync (int? userId, int? conferenceId, string phoneName = null);

        /// <summary>
        /// Start the ManagedConference of given userId &amp; conferenceId
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="phoneName"> (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> StartManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId, string phoneName = null);
        /// <summary>
        /// Updates all inside assignments at once
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UpdateNumbersForAssignedPhonesAsync (List<NumberForPhoneAssignment> numberForPhoneAssignments, int? userId, int? phoneId);

        /// <summary>
        /// Updates all inside assignments at once
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UpdateNumbersForAssignedPhonesAsyncWithHttpInfo (List<NumberForPhoneAssignment> numberForPhoneAssignments, int? userId, int? phoneId);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UpdatePermissionForUsersAsync (List<int?> usersList, int? permissionId, bool? granted);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UpdatePermissionForUsersAsyncWithHttpInfo (List<int?> usersList, int? permissionId, bool? granted);
        /// <summary>
        /// Update the phone number assignment.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;PhoneNumberAssignment&gt;</returns>
        System.Threading.Tasks.Task<List<PhoneNumberAssignment>> UpdatePhoneNumberAssignmentsAsync (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);

        /// <summary>
        /// Update the phone number assignment.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;PhoneNumberAssignment&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<PhoneNumberAssignment>>> UpdatePhoneNumberAssignmentsAsyncWithHttpInfo (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);
        /// <summary>
        /// Update the push notification setting
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UpdatePushNotificationAsync (PushChatNotificationSetting pushChatNotificationSetting, int? userId, int? phoneId);

        /// <summary>
        /// Update the push notification setting
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UpdatePushNotificationAsyncWithHttpInfo (PushChatNotificationSetting pushChatNotificationSetting, int? userId, int? phoneId);
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of User</returns>
        System.Threading.Tasks.Task<User> UsersMeGetAsync ();

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (User)</returns>
        System.Threading.Tasks.Task<ApiResponse<User>> UsersMeGetAsyncWithHttpInfo ();
        #endregion Asynchronous Operations
    }
}
