/*
 * Sends a PDF file as a fax to a number, returning a string, and publishes changes to the fax
 * being sent.
 */
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Events.Interfaces;

namespace CYTEREN.Domain.Services.Uci.Interfaces;

public interface IUciFaxService : IEventReceiver
{
	IObservable<bool> IsConnected { get; }
	IObservable<UciFax> SendingFaxChanged { get; }

	Task<string> SendFaxAsync(string faxNumber, string pdfFileName);
}
