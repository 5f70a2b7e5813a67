/*
 * Declares a fax send queue, published as a DynamicData change stream keyed by string id,
 * alongside an observable of the next queued fax, whose value may be null.
 */
using DynamicData;
using CYTEREN.Domain.Services.Fax.Models;

namespace CYTEREN.Domain.Services.Fax;

public interface IFaxQueueService
{
    IObservable<IChangeSet<QueuedFax, string>> Connect();
    IObservable<QueuedFax?> NextQueuedFaxToSendChanged { get; }

    void Enqueue(QueuedFax queuedFax);
    void Enqueue(string faxNumber, List<string> pdfFiles, bool deletePdfAfterSent);
    void Enqueue(string textFile, string pdfFile, bool deletePdfAfterSent);
    void Enqueue(string serialFaxInputFile, string serialFaxOutputFile, bool deletePdfAfterSent, int countOfConcurrentSerialFaxes);
    void DeleteQueuedFax(string queuedFaxId);
    /// <summary>
    /// Takes the same string id as DeleteQueuedFax but returns a Task to await.
    /// </summary>
    Task DeleteQueuedFaxAsync(string queuedFaxId);
    Task SendQueuedFaxManuallyAsync(string queuedFaxId);
}
