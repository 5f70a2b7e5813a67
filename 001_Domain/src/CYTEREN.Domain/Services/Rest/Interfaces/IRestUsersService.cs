/*
 * Handles user data over REST. It saves a user together with a password, an avatar file path and a
 * delete-avatar flag, changes the password, reads any user or the own user, lists display numbers
 * and accounts, and reads the own name. Passwords are passed as SecureString, and the using alias
 * binds User to the Swagger model type.
 */
using System.Security;
using IO.Swagger.Model;
using CYTEREN.Domain.Models;

namespace CYTEREN.Domain.Services.Rest.Interfaces;

using User = IO.Swagger.Model.User;

public interface IRestUsersService
{
    Task<bool> SaveUserAsync(User user, SecureString password, string avatarFilePath, bool deleteAvatar);
    Task<bool> ChangePasswordAsync(SecureString newPassword);
    Task<User?> GetUserAsync(int userId);
    Task<User?> GetOwnUserAsync();
    Task<List<PhoneNumberInfo>?> GetUserDisplayNumbersAsync(int userId);
    Task<List<PhoneNumberInfo>?> GetOwnDisplayNumbersAsync();
    Task<List<PhoneNumberInfo>?> GetOwnExternalDisplayNumbersAsync();
    Task<PhoneNumberInfo?> GetOwnDisplayNumber(string displayNumberId);
    Task<List<Account>?> GetAccountListAsync();

    /// <summary>
    /// The own name is offered both as an awaitable call and as a synchronous one below; both
    /// return a nullable string.
    /// </summary>
    Task<string?> GetOwnNameAsync();
	string? GetOwnName();
}
