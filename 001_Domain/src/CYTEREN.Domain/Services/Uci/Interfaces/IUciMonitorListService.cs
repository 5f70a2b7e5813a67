/*
 * Provides the monitoring list: a query ordered and paged by date range, deleting one or many
 * entries, and fetching a recording as a string or as a FileStream that may be null.
 */
using System.IO;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciMonitorListService : IEventReceiver
{
	IObservable<bool> IsConnected { get; }

	/// <summary>
	/// Takes endDate before startDate; startOffset and requestCount select the page.
	/// </summary>
	Task<List<UciVoiceListEntry>> GetMonitorListAsync(DateTime endDate, DateTime startDate, UciMonitorListEntryProperties orderBy, UciOrderDirection uciOrderDirection, int startOffset, int requestCount);

	Task DeleteMonitorListEntryAsync(string monitoringId);
	Task DeleteMonitorListEntriesAsync(List<string> monitoringIds);
	Task<string> GetMonitorFileAsync(string entryId);
	Task<FileStream?> GetMonitorFileStreamAsync(string entryId);
}
