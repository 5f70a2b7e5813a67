/*
 * An outgoing fax in the local queue, XML-serializable, whose send state and retry count announce
 * each real change through observables replaying the latest value.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml.Serialization;
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.Domain.Services.Fax.Models;

/// <summary>
/// A fax waiting in the local fax queue (saved in the settings folder between runs).
/// </summary>
public class QueuedFax
{
    private readonly ISubject<OneHubOutgoingFaxState> _stateChanged = new ReplaySubject<OneHubOutgoingFaxState>(1);
    private readonly ISubject<int> _retryCountChanged = new ReplaySubject<int>(1);
    private OneHubOutgoingFaxState _outgoingFaxState;
    private int _retryCount;

    /// <summary>
    /// A fresh GUID per new instance; when read back from XML, the stored Id replaces it, as the
    /// stored Timestamp replaces the creation time below.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string FaxNumber { get; set; }
    public string OriginalFaxNumber { get; set; }
    public string FilePath { get; set; }
    public bool DeleteTemporaryFile { get; set; }
    public string ResultOutputPath { get; set; }
    public string UciFaxId { get; set; }
    public UciFaxState UciFaxState { get; set; }
    public DateTime Timestamp { get; set; } = DateTime.Now;

    /// <summary>
    /// Left out of the XML; the state itself is saved through OutgoingFaxState.
    /// </summary>
    [XmlIgnore]
    public IObservable<OneHubOutgoingFaxState> StateChanged => _stateChanged.AsObservable();

    [XmlIgnore]
    public IObservable<int> RetryCountChanged => _retryCountChanged.AsObservable();

    public OneHubOutgoingFaxState OutgoingFaxState
    {
        get => _outgoingFaxState;
        set
        {
            // Unchanged values raise nothing; a new fax starts at Sending, the default, so setting
            // Sending first emits nothing.
            if (Equals(_outgoingFaxState, value))
            {
                return;
            }

            _outgoingFaxState = value;
            _stateChanged.OnNext(value);
        }
    }

    public int RetryCount
    {
        get => _retryCount;
        set
        {
            // Starts at 0, so the first retry, setting 1, is the first value emitted.
            if (Equals(_retryCount, value))
            {
                return;
            }

            _retryCount = value;
            _retryCountChanged.OnNext(value);
        }
    }
}
