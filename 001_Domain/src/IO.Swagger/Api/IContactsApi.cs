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
    public interface IContactsApi : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Deletes the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <returns></returns>
        void DeleteContact (string contactId);

        /// <summary>
        /// Deletes the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DeleteContactWithHttpInfo (string contactId);
        /// <summary>
        /// Deletes the specified tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <returns></returns>
        void DeleteTag (string tagId);

        /// <summary>
        /// Deletes the specified tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DeleteTagWithHttpInfo (string tagId);
        /// <summary>
        /// Returns the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Contact</returns>
        Contact GetContact (string contactId, string userId = null);

        /// <summary>
        /// Returns the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>ApiResponse of Contact</returns>
        ApiResponse<Contact> GetContactWithHttpInfo (string contactId, string userId = null);
        /// <summary>
        /// Returns the contacts of the logged-in user with the specified search terms. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"> (optional)</param>
        /// <param name="tags"> (optional)</param>
        /// <param name="searchTerms"> (optional)</param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>ContactList</returns>
        ContactList GetContactList (string userId = null, List<string> tags = null, string searchTerms = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);

        /// <summary>
        /// Returns the contacts of the logged-in user with the specified search terms. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"> (optional)</param>
        /// <param name="tags"> (optional)</param>
        /// <param name="searchTerms"> (optional)</param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>ApiResponse of ContactList</returns>
        ApiResponse<ContactList> GetContactListWithHttpInfo (string userId = null, List<string> tags = null, string searchTerms = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        /// <summary>
        /// Returns the available contact properties and its respecting validation properties. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lang">Return the scheme with the specified translation language (optional, default to EN)</param>
        /// <returns>ContactsScheme</returns>
        ContactsScheme GetScheme (string lang = null);

        /// <summary>
        /// Returns the available contact properties and its respecting validation properties. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lang">Return the scheme with the specified translation language (optional, default to EN)</param>
        /// <returns>ApiResponse of ContactsScheme</returns>
        ApiResponse<ContactsScheme> GetSchemeWithHttpInfo (string lang = null);
        /// <summary>
        /// Returns the tag of the logged-in user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns></returns>
        void GetTag (string tagId, string userId = null);

        /// <summary>
        /// Returns the tag of the logged-in user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> GetTagWithHttpInfo (string tagId, string userId = null);
        /// <summary>
        /// Returns the tags of the logged-in user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"> (optional)</param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>List&lt;Tag&gt;</returns>
        List<Tag> GetTagList (string userId = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);

        /// <summary>
        /// Returns the tags of the logged-in user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"> (optional)</param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>ApiResponse of List&lt;Tag&gt;</returns>
        ApiResponse<List<Tag>> GetTagListWithHttpInfo (string userId = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        /// <summary>
        /// Adds a contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contact">Consider that EVERY attributes in the contact object must be present. Otherwise it will be removed from the entry. For example, if the users emailAddress is currently set, the attribute emailAdress is non-nullable and maybe not changeable on the provider. Therefore you have to make sure, that the parameter emailAddress is not empty and has a valid value. Therefore you can use GET contacts/{contactId} to get the currents users values.</param>
        /// <param name="userId"> (optional)</param>
        /// <returns></returns>
        void PostContact (Contact contact, string userId = null);

        /// <summary>
        /// Adds a contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contact">Consider that EVERY attributes in the contact object must be present. Otherwise it will be removed from the entry. For example, if the users emailAddress is currently set, the attribute emailAdress is non-nullable and maybe not changeable on the provider. Therefore you have to make sure, that the parameter emailAddress is not empty and has a valid value. Therefore you can use GET contacts/{contactId} to get the currents users values.</param>
        /// <param name="userId"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PostContactWithHttpInfo (Contact contact, string userId = null);
        /// <summary>
        /// Adds a tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tag"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns></returns>
        void PostTag (Tag tag, string userId = null);

        /// <summary>
        /// Adds a tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tag"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PostTagWithHttpInfo (Tag tag, string userId = null);
        /// <summary>
        /// Modifies the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="contact">Consider that EVERY attributes in the contact object must be present. Otherwise it will be removed from the entry. For example, if the users emailAddress is currently set, the attribute emailAdress is non-nullable and maybe not changeable on the provider. Therefore you have to make sure, that the parameter emailAddress is not empty and has a valid value. Therefore you can use GET contacts/{contactId} to get the currents users values.</param>
        /// <param name="userId"> (optional)</param>
        /// <returns></returns>
        void PutContact (string contactId, Contact contact, string userId = null);

        /// <summary>
        /// Modifies the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="contact">Consider that EVERY attributes in the contact object must be present. Otherwise it will be removed from the entry. For example, if the users emailAddress is currently set, the attribute emailAdress is non-nullable and maybe not changeable on the provider. Therefore you have to make sure, that the parameter emailAddress is not empty and has a valid value. Therefore you can use GET contacts/{contactId} to get the currents users values.</param>
        /// <param name="userId"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PutContactWithHttpInfo (string contactId, Contact contact, string userId = null);
        /// <summary>
        /// Modifies the specified tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <param name="tag"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns></returns>
        void PutTag (string tagId, Tag tag, string userId = null);

        /// <summary>
        /// Modifies the specified tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <param name="tag"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PutTagWithHttpInfo (string tagId, Tag tag, string userId = null);
        #endregion Synchronous Operations
        #region Asynchronous Operations
        /// <summary>
        /// Deletes the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DeleteContactAsync (string contactId);

        /// <summary>
        /// Deletes the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DeleteContactAsyncWithHttpInfo (string contactId);
        /// <summary>
        /// Deletes the specified tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DeleteTagAsync (string tagId);

        /// <summary>
        /// Deletes the specified tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DeleteTagAsyncWithHttpInfo (string tagId);
        /// <summary>
        /// Returns the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of Contact</returns>
        System.Threading.Tasks.Task<Contact> GetContactAsync (string contactId, string userId = null);

        /// <summary>
        /// Returns the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of ApiResponse (Contact)</returns>
        System.Threading.Tasks.Task<ApiResponse<Contact>> GetContactAsyncWithHttpInfo (string contactId, string userId = null);
        /// <summary>
        /// Returns the contacts of the logged-in user with the specified search terms. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"> (optional)</param>
        /// <param name="tags"> (optional)</param>
        /// <param name="searchTerms"> (optional)</param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>Task of ContactList</returns>
        System.Threading.Tasks.Task<ContactList> GetContactListAsync (string userId = null, List<string> tags = null, string searchTerms = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);

        /// <summary>
        /// Returns the contacts of the logged-in user with the specified search terms. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"> (optional)</param>
        /// <param name="tags"> (optional)</param>
        /// <param name="searchTerms"> (optional)</param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>Task of ApiResponse (ContactList)</returns>
        System.Threading.Tasks.Task<ApiResponse<ContactList>> GetContactListAsyncWithHttpInfo (string userId = null, List<string> tags = null, string searchTerms = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        /// <summary>
        /// Returns the available contact properties and its respecting validation properties. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lang">Return the scheme with the specified translation language (optional, default to EN)</param>
        /// <returns>Task of ContactsScheme</returns>
        System.Threading.Tasks.Task<ContactsScheme> GetSchemeAsync (string lang = null);

        /// <summary>
        /// Returns the available contact properties and its respecting validation properties. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lang">Return the scheme with the specified translation language (optional, default to EN)</param>
        /// <returns>Task of ApiResponse (ContactsScheme)</returns>
        System.Threading.Tasks.Task<ApiResponse<ContactsScheme>> GetSchemeAsyncWithHttpInfo (string lang = null);
        /// <summary>
        /// Returns the tag of the logged-in user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task GetTagAsync (string tagId, string userId = null);

        /// <summary>
        /// Returns the tag of the logged-in user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> GetTagAsyncWithHttpInfo (string tagId, string userId = null);
        /// <summary>
        /// Returns the tags of the logged-in user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"> (optional)</param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>Task of List&lt;Tag&gt;</returns>
        System.Threading.Tasks.Task<List<Tag>> GetTagListAsync (string userId = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);

        /// <summary>
        /// Returns the tags of the logged-in user. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"> (optional)</param>
        /// <param name="page">Index of the page (each page contains 10 entries) (optional, default to 1)</param>
        /// <param name="pagesize">Maximum number of entries per page (optional, default to 10)</param>
        /// <param name="sort"> (optional)</param>
        /// <param name="sortdirection"> (optional)</param>
        /// <returns>Task of ApiResponse (List&lt;Tag&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Tag>>> GetTagListAsyncWithHttpInfo (string userId = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        /// <summary>
        /// Adds a contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contact">Consider that EVERY attributes in the contact object must be present. Otherwise it will be removed from the entry. For example, if the users emailAddress is currently set, the attribute emailAdress is non-nullable and maybe not changeable on the provider. Therefore you have to make sure, that the parameter emailAddress is not empty and has a valid value. Therefore you can use GET contacts/{contactId} to get the currents users values.</param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PostContactAsync (Contact contact, string userId = null);

        /// <summary>
        /// Adds a contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contact">Consider that EVERY attributes in the contact object must be present. Otherwise it will be removed from the entry. For example, if the users emailAddress is currently set, the attribute emailAdress is non-nullable and maybe not changeable on the provider. Therefore you have to make sure, that the parameter emailAddress is not empty and has a valid value. Therefore you can use GET contacts/{contactId} to get the currents users values.</param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PostContactAsyncWithHttpInfo (Contact contact, string userId = null);
        /// <summary>
        /// Adds a tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tag"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PostTagAsync (Tag tag, string userId = null);

        /// <summary>
        /// Adds a tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tag"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PostTagAsyncWithHttpInfo (Tag tag, string userId = null);
        /// <summary>
        /// Modifies the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="contact">Consider that EVERY attributes in the contact object must be present. Otherwise it will be removed from the entry. For example, if the users emailAddress is currently set, the attribute emailAdress is non-nullable and maybe not changeable on the provider. Therefore you have to make sure, that the parameter emailAddress is not empty and has a valid value. Therefore you can use GET contacts/{contactId} to get the currents users values.</param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PutContactAsync (string contactId, Contact contact, string userId = null);

        /// <summary>
        /// Modifies the specified contact. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="contact">Consider that EVERY attributes in the contact object must be present. Otherwise it will be removed from the entry. For example, if the users emailAddress is currently set, the attribute emailAdress is non-nullable and maybe not changeable on the provider. Therefore you have to make sure, that the parameter emailAddress is not empty and has a valid value. Therefore you can use GET contacts/{contactId} to get the currents users values.</param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PutContactAsyncWithHttpInfo (string contactId, Contact contact, string userId = null);
        /// <summary>
        /// Modifies the specified tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <param name="tag"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PutTagAsync (string tagId, Tag tag, string userId = null);

        /// <summary>
        /// Modifies the specified tag. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tagId"></param>
        /// <param name="tag"></param>
        /// <param name="userId"> (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PutTagAsyncWithHttpInfo (string tagId, Tag tag, string userId = null);
        #endregion Asynchronous Operations
    }
}
