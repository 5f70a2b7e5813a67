/*
 * Handles function-key configuration over REST: reading the key list, the defaults and a single
 * key for editing, writing back a whole list, listing phones for the key set and synchronizing the
 * keys with one phone. All read calls can return null.
 */
using IO.Swagger.Model;

namespace CYTEREN.Domain.Services.Rest.Interfaces;

public interface IRestFunctionKeysService
{
    Task UpdateFunctionKeysAsync(List<FunctionKey> functionKeys);
    Task SynchronizeFunctionKeysWithPhoneAsync(string phoneId);
    Task<List<FunctionKey>?> GetFunctionKeysAsync();
    Task<EditFunctionKey?> GetFunctionKeyDefaultsAsync();
    Task<EditFunctionKey?> GetEditFunctionKeyAsync(string keyId);
    Task<List<string>?> GetPhonesForFunctionKeySetAsync();
}
