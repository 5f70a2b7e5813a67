/*
 * Declares the contract for querying and changing user permissions: listing all permissions
 * optionally filtered by a licenseType string, reading one user's permissions, finding users
 * holding a permission, and writing grants either per user or per permission. Each call has plain,
 * WithHttpInfo, Async and AsyncWithHttpInfo forms.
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
    public interface IPermissionsApi : IApiAccessor
    {
        List<PermissionInfo> GetPermissions(string licenseType = default(string));
        ApiResponse<List<PermissionInfo>> GetPermissionsWithHttpInfo(string licenseType = default(string));
        List<PermissionInfo> GetUserPermissions(int? userId);
        ApiResponse<List<PermissionInfo>> GetUserPermissionsWithHttpInfo(int? userId);
        /// <summary>
        /// GetUsersWithPermission returns User objects, not the nullable int ids that
        /// UpdatePermissionForUsers takes in its usersList.
        /// </summary>
        List<User> GetUsersWithPermission(int? permissionId);
        ApiResponse<List<User>> GetUsersWithPermissionWithHttpInfo(int? permissionId);
        /// <summary>
        /// PutUserPermissions takes one user and a list of permission ids, while
        /// UpdatePermissionForUsers takes a list of user ids, one permission id and a granted flag;
        /// granted has no default, so callers must always pass it, even if only null.
        /// </summary>
        void PutUserPermissions(int? userId, List<int?> permissions);
        ApiResponse<object> PutUserPermissionsWithHttpInfo(int? userId, List<int?> permissions);
        void UpdatePermissionForUsers(List<int?> usersList, int? permissionId, bool? granted);
        ApiResponse<object> UpdatePermissionForUsersWithHttpInfo(List<int?> usersList, int? permissionId, bool? granted);
        Task<List<PermissionInfo>> GetPermissionsAsync(string licenseType = default(string));
        Task<ApiResponse<List<PermissionInfo>>> GetPermissionsAsyncWithHttpInfo(string licenseType = default(string));
        Task<List<PermissionInfo>> GetUserPermissionsAsync(int? userId);
        Task<ApiResponse<List<PermissionInfo>>> GetUserPermissionsAsyncWithHttpInfo(int? userId);
        Task<List<User>> GetUsersWithPermissionAsync(int? permissionId);
        Task<ApiResponse<List<User>>> GetUsersWithPermissionAsyncWithHttpInfo(int? permissionId);
        Task PutUserPermissionsAsync(int? userId, List<int?> permissions);
        Task<ApiResponse<object>> PutUserPermissionsAsyncWithHttpInfo(int? userId, List<int?> permissions);
        Task UpdatePermissionForUsersAsync(List<int?> usersList, int? permissionId, bool? granted);
        Task<ApiResponse<object>> UpdatePermissionForUsersAsyncWithHttpInfo(List<int?> usersList, int? permissionId, bool? granted);
    }
}
