/*
 * Provides the fax list: a query ordered and paged by folder and group, deleting or moving one or
 * many entries, and fetching a fax either as a string or as a FileStream, both of which may be
 * null.
 */
using System.IO;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciFaxListService : IEventReceiver
{
	IObservable<bool> IsConnected { get; }

	/// <summary>
	/// Takes endDate before startDate; startOffset and requestCount select the page.
	/// </summary>
	Task<List<UciFaxListEntry>> GetFaxListAsync(DateTime endDate, DateTime startDate, UciFaxFolder folder,
			string groupRestriction, UciFaxListEntryProperties orderBy, UciOrderDirection uciOrderDirection, int startOffset, int requestCount);

	Task DeleteFaxListEntryAsync(string faxId);
	Task DeleteFaxListEntriesAsync(List<string> faxEntryIds);
	Task MoveFaxListEntryAsync(string faxId, UciFaxFolder uciFaxFolder);
	Task MoveFaxListEntriesAsync(List<string> faxIds, UciFaxFolder uciFaxFolder);
	Task<string?> GetFaxFileAsync(string faxId);
	Task<FileStream?> GetFaxFileStreamAsync(string faxId);
}
