/*
 * Declares the contract for listing, reading, creating, saving and deleting groups, where single
 * groups are addressed by a nullable int groupid. Each operation has a plain form, a WithHttpInfo
 * form returning ApiResponse<T>, and Async versions of both.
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
    public interface IGroupsApi : IApiAccessor
    {
        /// <summary>
        /// CreateGroup and SaveGroup share the same signature, a Group in and nothing back, so they
        /// differ only in name at this level.
        /// </summary>
        void CreateGroup(Group group);
        ApiResponse<object> CreateGroupWithHttpInfo(Group group);
        /// <summary>
        /// removeVoiceboxes is a nullable bool defaulting to null, so an omitted argument is a
        /// distinct value from an explicit false.
        /// </summary>
        void DeleteGroup(int? groupid, bool? removeVoiceboxes = default(bool?));
        ApiResponse<object> DeleteGroupWithHttpInfo(int? groupid, bool? removeVoiceboxes = default(bool?));
        Group GetGroup(int? groupid);
        ApiResponse<Group> GetGroupWithHttpInfo(int? groupid);
        List<GroupListItem> GetGroups(string searchTerm = default(string));
        ApiResponse<List<GroupListItem>> GetGroupsWithHttpInfo(string searchTerm = default(string));
        void SaveGroup(Group group);
        ApiResponse<object> SaveGroupWithHttpInfo(Group group);
        Task CreateGroupAsync(Group group);
        Task<ApiResponse<object>> CreateGroupAsyncWithHttpInfo(Group group);
        Task DeleteGroupAsync(int? groupid, bool? removeVoiceboxes = default(bool?));
        Task<ApiResponse<object>> DeleteGroupAsyncWithHttpInfo(int? groupid, bool? removeVoiceboxes = default(bool?));
        Task<Group> GetGroupAsync(int? groupid);
        Task<ApiResponse<Group>> GetGroupAsyncWithHttpInfo(int? groupid);
        Task<List<GroupListItem>> GetGroupsAsync(string searchTerm = default(string));
        Task<ApiResponse<List<GroupListItem>>> GetGroupsAsyncWithHttpInfo(string searchTerm = default(string));
        Task SaveGroupAsync(Group group);
        Task<ApiResponse<object>> SaveGroupAsyncWithHttpInfo(Group group);
    }
  
}
