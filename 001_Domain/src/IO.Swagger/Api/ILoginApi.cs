/*
 * Declares the login contract: GetLogin returns a Login model, Login exchanges a Login for an
 * AuthToken, and Logout takes a token as a plain string, each in plain, WithHttpInfo, Async and
 * AsyncWithHttpInfo forms.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    public interface ILoginApi : IApiAccessor
    {
        Login GetLogin();
        ApiResponse<Login> GetLoginWithHttpInfo();
        AuthToken Login(Login login);
        ApiResponse<AuthToken> LoginWithHttpInfo(Login login);
        /// <summary>
        /// Logout takes a string rather than the AuthToken type that Login returns.
        /// </summary>
        void Logout(string authToken);
        ApiResponse<object> LogoutWithHttpInfo(string authToken);
        Task<Login> GetLoginAsync();
        Task<ApiResponse<Login>> GetLoginAsyncWithHttpInfo();
        Task<AuthToken> LoginAsync(Login login);
        Task<ApiResponse<AuthToken>> LoginAsyncWithHttpInfo(Login login);
        Task LogoutAsync(string authToken);
        Task<ApiResponse<object>> LogoutAsyncWithHttpInfo(string authToken);
    }
}
