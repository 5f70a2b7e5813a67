/*
 * Runs the blocking account requests on the Requests object inherited from the UciService base
 * inside Task.Run, so callers can await them without blocking. Each method catches any exception,
 * logs it and returns a fallback value of false or null instead of throwing. The two search
 * methods first convert the domain search types with UciUtils, then send them with the search
 * value in one searchUserData call. They wrap the returned UserData items in UciUserData models.
 */
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using CYTEREN.Domain.Models.Uci.Account;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using Splat;
using UciUserDatum = CYTEREN.Domain.Models.Uci.Account.UciUserData;

namespace CYTEREN.Domain.Services.Uci;

public class UciAccountService : UciService<IUciPseudoEvents, UciAccountRequests>, IUciAccountService
{
    public UciAccountService(IUciConnectionService? uciConnectionService = null, IEventService? eventService = null,
        string? agentName = null)
        : base(uciConnectionService, eventService, agentName)
    {
    }

    public async Task<bool> GetPasswordChangeRequiredAsync()
    {
        return await Task.Run(() =>
        {
            try
            {
                // When Requests is null the result is false, the same value returned after a
                // logged failure.
                return Requests?.getPasswordChangeRequired() ?? false;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return false;
        });
    }


    public async Task<UciUserDatum?> SearchAccountAsync(UciUserDataSearchType searchType, string searchValue)
    {
        return await Task.Run(() =>
        {
            try
            {
                // The single search type is wrapped in an array because the converter takes a
                // collection of types.
                var userDataSearchTypes =
                    UciUtils.ConvertUciUserDataSearchTypesToUserDataSearchTypes(
                        new[] { searchType });

                var userDataList =
                    Requests?.searchUserData(searchValue, userDataSearchTypes);

                if (userDataList == null)
                {
                    return null;
                }

                // Only the first match is returned, and an empty result gives null, the same value
                // as a failed request.
                return userDataList.size() <= 0
                    ? null
                    : new UciUserDatum((UserData)userDataList.get(0));
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return null;
        });
    }

    public async Task<List<UciUserDatum>?> SearchAccountsAsync(string searchTerm,
        params UciUserDataSearchType[] uciUserDataSearchTypes)
    {
        return await Task.Run(() =>
        {
            try
            {
                var userDataSearchTypes =
                    UciUtils.ConvertUciUserDataSearchTypesToUserDataSearchTypes(
                        uciUserDataSearchTypes);

                var userDataList =
                    Requests?.searchUserData(searchTerm, userDataSearchTypes);

                var uciUserData = new List<UciUserDatum>();

                // Null here covers both a missing Requests object and a null reply. An empty list
                // is returned only when the request succeeded but matched nothing.
                if (userDataList == null)
                {
                    return null;
                }

                for (var i = 0; i < userDataList.size(); i++)
                {
                    // Null items in the reply are skipped, so the returned count can be lower than
                    // size().
                    UserData? userData = (UserData)userDataList.get(i);

                    if (userData != null)
                    {
                        uciUserData.Add(new UciUserDatum(userData));
                    }
                }

                return uciUserData;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            // Reached only after an exception, so callers cannot tell a failure from a missing
            // connection.
            return null;
        });
    }
}
