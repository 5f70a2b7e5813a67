/*
 * Declares the contract for reading, creating, replacing and deleting FmcPhone records, each
 * addressed by an fmcId string and all optionally scoped by a userId string that defaults to null.
 * Every operation comes in four forms: a plain call, a WithHttpInfo call returning ApiResponse<T>,
 * and Async versions of both that return Task or Task<T> with the same payload types.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Extends IApiAccessor, so an implementation must supply that interface's members alongside
    /// the twenty declared here.
    /// </summary>
    public interface IIFMCApi : IApiAccessor
    {
        void DeleteFmcPhone(string fmcId, string userId = default(string));
        /// <summary>
        /// Where the plain call returns nothing, the detailed form is typed
        /// ApiResponse&lt;object&gt; because there is no payload type to carry.
        /// </summary>
        ApiResponse<object> DeleteFmcPhoneWithHttpInfo(string fmcId, string userId = default(string));
        FmcPhone GetFmcPhone(string fmcId, string userId = default(string));
        ApiResponse<FmcPhone> GetFmcPhoneWithHttpInfo(string fmcId, string userId = default(string));
        List<FmcPhone> GetFmcPhones(string userId = default(string));
        ApiResponse<List<FmcPhone>> GetFmcPhonesWithHttpInfo(string userId = default(string));
        /// <summary>
        /// PostFmcPhone takes no fmcId and returns an FmcPhone, whereas PutFmcPhone needs the fmcId
        /// and returns nothing, so of the write calls only the post gives back a record.
        /// </summary>
        FmcPhone PostFmcPhone(FmcPhone fmcPhone, string userId = default(string));
        ApiResponse<FmcPhone> PostFmcPhoneWithHttpInfo(FmcPhone fmcPhone, string userId = default(string));
        void PutFmcPhone(string fmcId, FmcPhone fmcPhone, string userId = default(string));
        ApiResponse<object> PutFmcPhoneWithHttpInfo(string fmcId, FmcPhone fmcPhone, string userId = default(string));
        Task DeleteFmcPhoneAsync(string fmcId, string userId = default(string));
        Task<ApiResponse<object>> DeleteFmcPhoneAsyncWithHttpInfo(string fmcId, string userId = default(string));
        Task<FmcPhone> GetFmcPhoneAsync(string fmcId, string userId = default(string));
        Task<ApiResponse<FmcPhone>> GetFmcPhoneAsyncWithHttpInfo(string fmcId, string userId = default(string));
        Task<List<FmcPhone>> GetFmcPhonesAsync(string userId = default(string));
        Task<ApiResponse<List<FmcPhone>>> GetFmcPhonesAsyncWithHttpInfo(string userId = default(string));
        Task<FmcPhone> PostFmcPhoneAsync(FmcPhone fmcPhone, string userId = default(string));
        Task<ApiResponse<FmcPhone>> PostFmcPhoneAsyncWithHttpInfo(FmcPhone fmcPhone, string userId = default(string));
        Task PutFmcPhoneAsync(string fmcId, FmcPhone fmcPhone, string userId = default(string));
        Task<ApiResponse<object>> PutFmcPhoneAsyncWithHttpInfo(string fmcId, FmcPhone fmcPhone, string userId = default(string));
    }
  
}
