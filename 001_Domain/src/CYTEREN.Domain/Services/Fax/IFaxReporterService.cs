/*
 * Contract for recording how a queued fax ended.
 */
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Fax.Models;

namespace CYTEREN.Domain.Services.Fax;

public interface IFaxReporterService
{
    void Report(QueuedFax queuedFax, UciFax uciFax);
}
