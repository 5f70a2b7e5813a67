/*
 * Starts server detection asynchronously and publishes the detection result, which may be null, as
 * an observable.
 */
using CYTEREN.Domain.Models.Various;

namespace CYTEREN.Domain.Services.AutoProv;

public interface IAutoProvService
{
	IObservable<AutoProvInfo?> AutoProvInfoChanged { get; }

	Task DetectServerAsync();
}
