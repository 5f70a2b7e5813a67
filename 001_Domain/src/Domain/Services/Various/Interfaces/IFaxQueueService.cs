using DynamicData;
using CYTEREN.Domain.Models.Various;

namespace CYTEREN.Domain.Services.Various.Interfaces;

public interface IFaxQueueService
{
    IObservable<IChangeSet<QueuedFax>> Connect();
    IObservable<QueuedFax?> NextQueuedFaxToSendChanged { get; }

    void Enqueue(string faxNumber, List<string> pdfFiles, bool deletePdfAfterSent);
    void Enqueue(string textFile, string pdfFile, bool deletePdfAfterSent);
    void Enqueue(string serialFaxInputFile, string serialFaxOutputFile, bool deletePdfAfterSent, int countOfConcurrentSerialFaxes);
    void DeleteQueuedFax(string queuedFaxId);
}
