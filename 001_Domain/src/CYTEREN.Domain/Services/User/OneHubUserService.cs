/*
 * Builds OneHubUser objects from UCI account data. Lookups by id, the full list and searches all
 * go through SearchAccountsAsync with a search type and are then mapped by ToOneHubUser. Avatars
 * take two steps: the user state gives a hash, and the hash gives the image. Every service is
 * resolved through EnsureService when first needed.
 */
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Models.Uci.Account;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.User;

/// <summary>
/// The users of the server, from the UCI account search; a user's id is its account id.
/// </summary>
public class OneHubUserService : IOneHubUserService
{
    private IUciAccountService? _uciAccountService;
    private IUciUserStateService? _uciUserStateService;
    private IUciCallService? _uciCallService;

    public OneHubUserService(IUciAccountService? uciAccountService = null, IUciUserStateService? uciUserStateService = null,
        IUciCallService? uciCallService = null)
    {
        _uciAccountService = uciAccountService;
        _uciUserStateService = uciUserStateService;
        _uciCallService = uciCallService;
    }

    private IUciAccountService UciAccountService => _uciAccountService ??= ValidateUtils.EnsureService<IUciAccountService>(null);

    /// <summary>
    /// The user's avatar as the server keeps it, empty when the user has none.
    /// </summary>
    public async Task<byte[]> GetAvatarAsync(string userId)
    {
        _uciUserStateService ??= ValidateUtils.EnsureService<IUciUserStateService>(null);
        _uciCallService ??= ValidateUtils.EnsureService<IUciCallService>(null);

        // User ids are account ids as text; one that does not parse, such as "abc", gets an empty
        // array without asking the server.
        if (!int.TryParse(userId, out var accountId))
        {
            return Array.Empty<byte>();
        }

        var avatarHash = (await _uciUserStateService.GetUciUserStateAsync(accountId, false))?.AvatarHash;
        // A null or empty hash, or a null image, each give an empty array rather than null.
        return string.IsNullOrEmpty(avatarHash)
            ? Array.Empty<byte>()
            : await _uciCallService.GetImageOfHashAsync(avatarHash) ?? Array.Empty<byte>();
    }

    public async Task<OneHubUser?> GetUserAsync(string userId)
    {
        var users = await UciAccountService.SearchAccountsAsync(userId, UciUserDataSearchType.CompleteData);
        // Only the account whose id text equals userId exactly is kept; with no such account, or a
        // null result, the method returns null.
        var userData = users?.FirstOrDefault(user => user.AccountId.ToString() == userId);
        return userData is null ? null : ToOneHubUser(userData);
    }

    public async Task<List<OneHubUser>> GetUsersAsync()
    {
        var users = await UciAccountService.SearchAccountsAsync(string.Empty, UciUserDataSearchType.CompleteData);
        // A null search result gives an empty list.
        return users?.Select(ToOneHubUser).ToList() ?? new List<OneHubUser>();
    }

    /// <summary>
    /// The users whose name holds the search term or whose number is the search term, as the search types ask.
    /// </summary>
    public async Task<List<OneHubUser>> SearchUsersAsync(string searchTerm, params OneHubUserSearchType[] userSearchTypes)
    {
        var found = new List<UciUserData>();
        if (userSearchTypes.Contains(OneHubUserSearchType.UserNumber))
        {
            // Number hits are taken as the server returns them, without further filtering.
            found.AddRange(await UciAccountService.SearchAccountsAsync(searchTerm, UciUserDataSearchType.OUT_DEVICE_NO) ?? new List<UciUserData>());
        }

        if (userSearchTypes.Contains(OneHubUserSearchType.Name))
        {
            var users = await UciAccountService.SearchAccountsAsync(searchTerm, UciUserDataSearchType.CompleteData) ?? new List<UciUserData>();
            // Name hits must contain the term, ignoring case; users with a null Name are left out.
            found.AddRange(users.Where(user => user.Name?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) == true));
        }

        // DistinctBy keeps the first entry per account, so a user found by number and by name
        // appears once. With no search types, the result is empty.
        return found.DistinctBy(user => user.AccountId).Select(ToOneHubUser).ToList();
    }

    /// <summary>
    /// The internal number exists only when PhoneNumber is set, carries the account id, and has its
    /// two flags set as a non-fax internal number. PhoneNumbers holds the phone numbers followed by
    /// the fax numbers, each flagged from its NumberType.
    /// </summary>
    internal static OneHubUser ToOneHubUser(UciUserData userData)
    {
        var id = userData.AccountId.ToString();
        return new OneHubUser
        {
            Id = id,
            Name = userData.Name,
            FirstName = userData.FirstName,
            LastName = userData.LastName,
            EmailAddress = userData.Email,
            InternalPhoneNumber = string.IsNullOrEmpty(userData.PhoneNumber)
                ? null
                : new OneHubPhoneNumber(id, string.Empty, string.Empty, userData.PhoneNumber, false, true),
            PhoneNumbers = userData.PhoneNumbers.Concat(userData.FaxNumbers)
                .Select(number => new OneHubPhoneNumber(number.Id.ToString(), string.Empty, string.Empty, number.Number,
                    number.NumberType == UciPhoneNumberType.PhoneNumberFax, number.NumberType == UciPhoneNumberType.PhoneNumberInternal))
                .ToList()
        };
    }
}
