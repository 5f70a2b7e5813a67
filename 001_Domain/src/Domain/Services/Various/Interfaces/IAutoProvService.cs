using CYTEREN.Domain.Models.Various;

namespace CYTEREN.Domain.Services.Various.Interfaces;

public interface IAutoProvService
{
	IObservable<AutoProvInfo?> AutoProvInfoChanged { get; }

	Task DetectServerAsync();
}
