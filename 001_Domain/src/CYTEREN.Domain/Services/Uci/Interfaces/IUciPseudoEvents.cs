namespace CYTEREN.Domain.Services.Uci.Interfaces;

/// <summary>
/// Events type of the UCI services that subscribe to no UCI events: <see cref="UciService{TEvent,TRequest}"/> skips the subscription.
/// </summary>
public interface IUciPseudoEvents
{
}
