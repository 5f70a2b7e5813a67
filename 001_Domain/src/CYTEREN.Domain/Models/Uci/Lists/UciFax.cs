/*
 * Wraps a UCI fax record and keeps its id, called number and timestamp from construction. Page
 * counts and state are refreshed through Update, and state changes are published on StateChanged.
 */
namespace CYTEREN.Domain.Models.Uci.Lists;

using System.Reactive.Linq;
using System.Reactive.Subjects;

using NLog;

using CYTEREN.Domain.Utils;

using de.cyteren.integration.uci.java.v30.types;

public class UciFax
{
    private static readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    /// Replays only the latest state to new subscribers; the constructor assigns State directly, so
    /// nothing is emitted until Update sees a different state.
    /// </summary>
    private readonly ISubject<UciFaxState> _stateChanged = new ReplaySubject<UciFaxState>(1);

    internal UciFax(Fax fax)
    {
        Id = fax.getId();
        State = fax.getState()
            .ConvertFaxState();
        SentPages = fax.getSentPages();
        TotalPages = fax.getTotalPages();
        CalledNumber = fax.getCalledNumber();
        Timestamp = fax.getTimestamp()
            .ConvertUciTimestampWithAdjustment();
        Logger.Trace($"Fax {Id}, pages: {SentPages} / {TotalPages}, number: {CalledNumber}, state: {State}");
    }

    public IObservable<UciFaxState> StateChanged => _stateChanged.AsObservable();

    public string Id { get; set; }

    public string CalledNumber { get; set; }

    public int SentPages { get; set; }

    public UciFaxState State { get; set; }

    public DateTime Timestamp { get; set; }

    public int TotalPages { get; set; }

    internal void Update(Fax fax)
    {
        // State goes through SetState so that a change is published, while page counts are
        // overwritten on every call.
        SetState(fax.getState()
            .ConvertFaxState());
        SentPages = fax.getSentPages();
        TotalPages = fax.getTotalPages();
        Logger.Trace($"Fax {Id}, pages: {SentPages} / {TotalPages}, number: {CalledNumber}, state: {State}");
    }

    private void SetState(UciFaxState state)
    {
        if (state == State)
        {
            return;
        }

        State = state;
        _stateChanged.OnNext(state);
    }
}
