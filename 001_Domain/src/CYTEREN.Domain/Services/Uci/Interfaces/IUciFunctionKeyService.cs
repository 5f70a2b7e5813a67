/*
 * Streams function keys as change sets. Callers can press a key with a parameter, read redirect
 * settings or call info for a key, search keys with or without avatars, and terminate a running
 * search given its search id and a key.
 */
using DynamicData;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciFunctionKeyService : IEventReceiver
{
    IObservable<IChangeSet<UciFunctionKey>> Connect();
    Task PressKeyAsync(string functionKeyId, string param);
    Task<List<UciRedirectSetting>?> GetRedirectionSettingsForKeyAsync(string functionKeyId);
    Task<List<UciCallInfo>?> GetCallInfoForKeyAsync(string functionKeyId);
	Task<List<UciFunctionKey>?> SearchFunctionKeysAsync(string searchTerm, UciFunctionKeySearchType searchType, bool includeAvatar);
	Task TerminateSearchRequestAsync(string searchId, UciFunctionKey uciFunctionKey);
}
