using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// (the operations of IContactsApi that the client calls)
    /// </summary>
    public partial class ContactsApi : IApiAccessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsApi"/> class using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        public ContactsApi(Configuration configuration)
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
        /// Deletes the specified contact.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task DeleteContactAsync(string contactId) => DeleteContactAsyncWithHttpInfo(contactId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> DeleteContactAsyncWithHttpInfo(string contactId)
        {
            var request = new RestRequest("/contacts/{contactId}", Method.Delete).AddUrlSegment("contactId", contactId);
            return Configuration.ApiClient.CallApiAsync<object>(request, "DeleteContact", ExceptionFactory);
        }

        /// <summary>
        /// Returns the specified contact.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<Contact> GetContactAsync(string contactId, string userId = null) => (await GetContactAsyncWithHttpInfo(contactId, userId)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<Contact>> GetContactAsyncWithHttpInfo(string contactId, string userId = null)
        {
            var request = new RestRequest("/contacts/{contactId}", Method.Get).AddUrlSegment("contactId", contactId);
            ApiClient.AddQuery(request, "userId", userId);
            return Configuration.ApiClient.CallApiAsync<Contact>(request, "GetContact", ExceptionFactory);
        }

        /// <summary>
        /// Returns a page of the contacts matching the tags and search terms.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<ContactList> GetContactListAsync(string userId = null, List<string> tags = null, string searchTerms = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
            => (await GetContactListAsyncWithHttpInfo(userId, tags, searchTerms, page, pagesize, sort, sortdirection)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<ContactList>> GetContactListAsyncWithHttpInfo(string userId = null, List<string> tags = null, string searchTerms = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
        {
            var request = new RestRequest("/contacts", Method.Get);
            ApiClient.AddQuery(request, "userId", userId);
            ApiClient.AddQuery(request, "tags", tags);
            ApiClient.AddQuery(request, "searchTerms", searchTerms);
            ApiClient.AddQuery(request, "page", page);
            ApiClient.AddQuery(request, "pagesize", pagesize);
            ApiClient.AddQuery(request, "sort", sort);
            ApiClient.AddQuery(request, "sortdirection", sortdirection);
            return Configuration.ApiClient.CallApiAsync<ContactList>(request, "GetContactList", ExceptionFactory);
        }

        /// <summary>
        /// Returns the scheme of the contacts (their blocks and attributes).
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<ContactsScheme> GetSchemeAsync(string lang = null) => (await GetSchemeAsyncWithHttpInfo(lang)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<ContactsScheme>> GetSchemeAsyncWithHttpInfo(string lang = null)
        {
            var request = ApiClient.AddQuery(new RestRequest("/contacts/scheme", Method.Get), "lang", lang);
            return Configuration.ApiClient.CallApiAsync<ContactsScheme>(request, "GetScheme", ExceptionFactory);
        }

        /// <summary>
        /// Returns the tags of the logged-in user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public async Task<List<Tag>> GetTagListAsync(string userId = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
            => (await GetTagListAsyncWithHttpInfo(userId, page, pagesize, sort, sortdirection)).Data;

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<List<Tag>>> GetTagListAsyncWithHttpInfo(string userId = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
        {
            var request = new RestRequest("/contacts/tags", Method.Get);
            ApiClient.AddQuery(request, "userId", userId);
            ApiClient.AddQuery(request, "page", page);
            ApiClient.AddQuery(request, "pagesize", pagesize);
            ApiClient.AddQuery(request, "sort", sort);
            ApiClient.AddQuery(request, "sortdirection", sortdirection);
            return Configuration.ApiClient.CallApiAsync<List<Tag>>(request, "GetTagList", ExceptionFactory);
        }

        /// <summary>
        /// Adds a contact.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task PostContactAsync(Contact contact, string userId = null) => PostContactAsyncWithHttpInfo(contact, userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> PostContactAsyncWithHttpInfo(Contact contact, string userId = null)
        {
            var request = ApiClient.AddQuery(new RestRequest("/contacts", Method.Post), "userId", userId);
            return Configuration.ApiClient.CallApiAsync<object>(ApiClient.AddJson(request, contact), "PostContact", ExceptionFactory);
        }

        /// <summary>
        /// Modifies the specified contact.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task PutContactAsync(string contactId, Contact contact, string userId = null) => PutContactAsyncWithHttpInfo(contactId, contact, userId);

        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        public Task<ApiResponse<object>> PutContactAsyncWithHttpInfo(string contactId, Contact contact, string userId = null)
        {
            var request = new RestRequest("/contacts/{contactId}", Method.Put).AddUrlSegment("contactId", contactId);
            ApiClient.AddQuery(request, "userId", userId);
            return Configuration.ApiClient.CallApiAsync<object>(ApiClient.AddJson(request, contact), "PutContact", ExceptionFactory);
        }
    }
}
