/*
 * Declares the contract for managing function keys grouped into sets identified by an fkSetId
 * string: listing sets and their keys, reading, creating, updating and deleting single keys,
 * replacing a set's whole key list, and linking sets to phones. Apart from
 * GetEditFunctionKeyDefaults, which takes no arguments, each operation accepts an optional
 * actOnBehalfOf string that defaults to null. Every operation has four forms: plain, WithHttpInfo
 * returning ApiResponse<T>, and the Async counterparts of both returning Task or Task<T>.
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
    /// Inherits IApiAccessor, so implementers supply its members in addition to the forty-four
    /// declared here.
    /// </summary>
    public interface IFunctionKeysApi: IApiAccessor
    {
        /// <summary>
        /// CreateFunctionKey takes the set id and a FunctionKey but no keyId and returns nothing,
        /// unlike the keyed calls below, so nothing returned by this call identifies the created
        /// key.
        /// </summary>
        void CreateFunctionKey(string fkSetId, FunctionKey functionKey, string actOnBehalfOf = default(string));
        ApiResponse<object> CreateFunctionKeyWithHttpInfo(string fkSetId, FunctionKey functionKey, string actOnBehalfOf = default(string));
        void DeleteFunctionKey(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        ApiResponse<object> DeleteFunctionKeyWithHttpInfo(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        /// <summary>
        /// GetEditFunctionKey returns an EditFunctionKey rather than a FunctionKey, addressed by
        /// the same fkSetId and keyId pair as GetFunctionKey; GetEditFunctionKeyDefaults returns
        /// the same type with no set, key or actOnBehalfOf argument at all.
        /// </summary>
        EditFunctionKey GetEditFunctionKey(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        ApiResponse<EditFunctionKey> GetEditFunctionKeyWithHttpInfo(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        EditFunctionKey GetEditFunctionKeyDefaults();
        ApiResponse<EditFunctionKey> GetEditFunctionKeyDefaultsWithHttpInfo();
        FunctionKey GetFunctionKey(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        ApiResponse<FunctionKey> GetFunctionKeyWithHttpInfo(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        /// <summary>
        /// The read calls nest: GetFunctionKeySets takes no id, GetFunctionKeys needs an fkSetId,
        /// and GetFunctionKey needs both fkSetId and keyId.
        /// </summary>
        List<FunctionKeySet> GetFunctionKeySets(string actOnBehalfOf = default(string));
        ApiResponse<List<FunctionKeySet>> GetFunctionKeySetsWithHttpInfo(string actOnBehalfOf = default(string));
        List<FunctionKey> GetFunctionKeys(string fkSetId, string actOnBehalfOf = default(string));
        ApiResponse<List<FunctionKey>> GetFunctionKeysWithHttpInfo(string fkSetId, string actOnBehalfOf = default(string));
        /// <summary>
        /// GetPhonesForFunctionKeySet reports phones as plain strings, the same type that
        /// PutFunctionKeySetOnPhone takes as its phone argument.
        /// </summary>
        List<string> GetPhonesForFunctionKeySet(string fkSetId, string actOnBehalfOf = default(string));
        ApiResponse<List<string>> GetPhonesForFunctionKeySetWithHttpInfo(string fkSetId, string actOnBehalfOf = default(string));
        void PutFunctionKeySetOnPhone(string fkSetId, string phone, string actOnBehalfOf = default(string));
        ApiResponse<object> PutFunctionKeySetOnPhoneWithHttpInfo(string fkSetId, string phone, string actOnBehalfOf = default(string));
        /// <summary>
        /// UpdateFunctionKey takes one FunctionKey addressed by fkSetId and keyId, while
        /// UpdateFunctionKeySet takes a whole List&lt;FunctionKey&gt; for the set with no key ids;
        /// both return nothing.
        /// </summary>
        void UpdateFunctionKey(string fkSetId, string keyId, FunctionKey functionKey, string actOnBehalfOf = default(string));
        ApiResponse<object> UpdateFunctionKeyWithHttpInfo(string fkSetId, string keyId, FunctionKey functionKey, string actOnBehalfOf = default(string));
        void UpdateFunctionKeySet(string fkSetId, List<FunctionKey> functionKeys, string actOnBehalfOf = default(string));
        ApiResponse<object> UpdateFunctionKeySetWithHttpInfo(string fkSetId, List<FunctionKey> functionKeys, string actOnBehalfOf = default(string));
        /// <summary>
        /// The Async forms mirror the synchronous ones argument for argument: a void call becomes
        /// Task, a call returning T becomes Task&lt;T&gt;, and the detailed versions put
        /// WithHttpInfo after the Async suffix.
        /// </summary>
        Task CreateFunctionKeyAsync(string fkSetId, FunctionKey functionKey, string actOnBehalfOf = default(string));
        Task<ApiResponse<object>> CreateFunctionKeyAsyncWithHttpInfo(string fkSetId, FunctionKey functionKey, string actOnBehalfOf = default(string));
        Task DeleteFunctionKeyAsync(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        Task<ApiResponse<object>> DeleteFunctionKeyAsyncWithHttpInfo(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        Task<EditFunctionKey> GetEditFunctionKeyAsync(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        Task<ApiResponse<EditFunctionKey>> GetEditFunctionKeyAsyncWithHttpInfo(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        Task<EditFunctionKey> GetEditFunctionKeyDefaultsAsync();
        Task<ApiResponse<EditFunctionKey>> GetEditFunctionKeyDefaultsAsyncWithHttpInfo();
        Task<FunctionKey> GetFunctionKeyAsync(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        Task<ApiResponse<FunctionKey>> GetFunctionKeyAsyncWithHttpInfo(string fkSetId, string keyId, string actOnBehalfOf = default(string));
        Task<List<FunctionKeySet>> GetFunctionKeySetsAsync(string actOnBehalfOf = default(string));
        Task<ApiResponse<List<FunctionKeySet>>> GetFunctionKeySetsAsyncWithHttpInfo(string actOnBehalfOf = default(string));
        Task<List<FunctionKey>> GetFunctionKeysAsync(string fkSetId, string actOnBehalfOf = default(string));
        Task<ApiResponse<List<FunctionKey>>> GetFunctionKeysAsyncWithHttpInfo(string fkSetId, string actOnBehalfOf = default(string));
        Task<List<string>> GetPhonesForFunctionKeySetAsync(string fkSetId, string actOnBehalfOf = default(string));
        Task<ApiResponse<List<string>>> GetPhonesForFunctionKeySetAsyncWithHttpInfo(string fkSetId, string actOnBehalfOf = default(string));
        Task PutFunctionKeySetOnPhoneAsync(string fkSetId, string phone, string actOnBehalfOf = default(string));
        Task<ApiResponse<object>> PutFunctionKeySetOnPhoneAsyncWithHttpInfo(string fkSetId, string phone, string actOnBehalfOf = default(string));
        Task UpdateFunctionKeyAsync(string fkSetId, string keyId, FunctionKey functionKey, string actOnBehalfOf = default(string));
        Task<ApiResponse<object>> UpdateFunctionKeyAsyncWithHttpInfo(string fkSetId, string keyId, FunctionKey functionKey, string actOnBehalfOf = default(string));
        Task UpdateFunctionKeySetAsync(string fkSetId, List<FunctionKey> functionKeys, string actOnBehalfOf = default(string));
        Task<ApiResponse<object>> UpdateFunctionKeySetAsyncWithHttpInfo(string fkSetId, List<FunctionKey> functionKeys, string actOnBehalfOf = default(string));
    }
  
}
