/*
 * Appends one quoted, semicolon-separated line per finished fax to the result file its queued fax
 * names, skipping faxes with none; appends are serialized by a lock and failures are only logged.
 */
using System.IO;
using NLog;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Fax.Models;

namespace CYTEREN.Domain.Services.Fax;

/// <summary>
/// Writes how each queued fax ended into the result file its serial fax names (one CSV line per fax).
/// </summary>
public class FaxReporterService : IFaxReporterService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly object _writeFaxResultLock = new();

    public void Report(QueuedFax queuedFax, UciFax uciFax)
    {
        if (string.IsNullOrEmpty(queuedFax.ResultOutputPath))
        {
            return;
        }

        try
        {
            // Columns: original number, dialed number, file, state, retries, pages as sent/total
            // (e.g. "3/5"), timestamp.
            string resultLine = $"\"{queuedFax.OriginalFaxNumber}\";\"{queuedFax.FaxNumber}\";\"{queuedFax.FilePath}\";\"{uciFax.State}\";\"{queuedFax.RetryCount}\";\"{uciFax.SentPages}/{uciFax.TotalPages}\";\"{uciFax.Timestamp}\"{Environment.NewLine}";

            // Opens the file in append mode under the lock, so two reports on this instance never
            // write at once.
            lock (_writeFaxResultLock)
            {
                using StreamWriter streamWriter = new StreamWriter(queuedFax.ResultOutputPath, true);
                streamWriter.Write(resultLine);
                streamWriter.Flush();
            }
        }
        catch (Exception exp)
        {
            Logger.Error(exp, "Write CSV report to " + queuedFax.ResultOutputPath);
        }
    }
}
