/*
 * Reports connection state and whether a password change is required. It looks up one account by a
 * typed value, or many accounts by a term across the given search types.
 */
using CYTEREN.Domain.Models.Uci.Account;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciAccountService
{
    IObservable<bool> IsConnected { get; }
    Task<bool> GetPasswordChangeRequiredAsync();
    Task<UciUserData?> SearchAccountAsync(UciUserDataSearchType searchType, string searchValue);
    Task<List<UciUserData>> SearchAccountsAsync(string searchTerm, params UciUserDataSearchType[] uciUserDataSearchTypes);
}
