/*
 * Declares the contract for assigning licenses and reading assignments, either per user through a
 * nullable int userId and a license type string or in bulk through a LicenseAssignmentRest object.
 * Each operation has plain, WithHttpInfo, Async and AsyncWithHttpInfo forms.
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
    public interface ILicensesApi : IApiAccessor
    {
        /// <summary>
        /// applyStandardPermissions defaults to null on both assignment calls, so leaving it out is
        /// not the same value as passing false.
        /// </summary>
        void AssignLicense(int? userId, string type, bool? applyStandardPermissions = default(bool?));
        ApiResponse<object> AssignLicenseWithHttpInfo(int? userId, string type, bool? applyStandardPermissions = default(bool?));
        /// <summary>
        /// AssignLicenses takes the same LicenseAssignmentRest type that GetLicensesAssignment
        /// returns, so a fetched assignment can be edited and passed back without conversion.
        /// </summary>
        void AssignLicenses(LicenseAssignmentRest licenseAssignment, bool? applyStandardPermissions = default(bool?));
        ApiResponse<object> AssignLicensesWithHttpInfo(LicenseAssignmentRest licenseAssignment, bool? applyStandardPermissions = default(bool?));
        string GetAssignedLicense(int? userId);
        ApiResponse<string> GetAssignedLicenseWithHttpInfo(int? userId);
        LicenseAssignmentRest GetLicensesAssignment();
        ApiResponse<LicenseAssignmentRest> GetLicensesAssignmentWithHttpInfo();
        Task AssignLicenseAsync(int? userId, string type, bool? applyStandardPermissions = default(bool?));
        Task<ApiResponse<object>> AssignLicenseAsyncWithHttpInfo(int? userId, string type, bool? applyStandardPermissions = default(bool?));
        Task AssignLicensesAsync(LicenseAssignmentRest licenseAssignment, bool? applyStandardPermissions = default(bool?));
        Task<ApiResponse<object>> AssignLicensesAsyncWithHttpInfo(LicenseAssignmentRest licenseAssignment, bool? applyStandardPermissions = default(bool?));
        Task<string> GetAssignedLicenseAsync(int? userId);
        Task<ApiResponse<string>> GetAssignedLicenseAsyncWithHttpInfo(int? userId);
        Task<LicenseAssignmentRest> GetLicensesAssignmentAsync();
        Task<ApiResponse<LicenseAssignmentRest>> GetLicensesAssignmentAsyncWithHttpInfo();
    }
  
}
