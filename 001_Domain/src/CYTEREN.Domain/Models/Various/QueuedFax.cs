using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Models.Various;

/// <summary>
/// A fax waiting in the local fax queue (saved in the settings folder between runs).
/// </summary>
public class QueuedFax
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string FaxNumber { get; set; }
    public string OriginalFaxNumber { get; set; }
    public string FilePath { get; set; }
    public bool DeleteTemporaryFile { get; set; }
    public string ResultOutputPath { get; set; }
    public string UciFaxId { get; set; }
    public UciFaxState UciFaxState { get; set; }
    public int RetryCount { get; set; }
}
