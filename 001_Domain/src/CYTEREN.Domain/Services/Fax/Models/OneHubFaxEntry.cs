/*
 * A fax list entry whose folder and name announce each real change through observables that replay
 * the latest value; the other properties are plain.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.Domain.Services.Common;

namespace CYTEREN.Domain.Services.Fax.Models;

public class OneHubFaxEntry
{
    private OneHubFaxFolder _faxFolder;
    private string _name;

    /// <summary>
    /// Holds one value, so a late subscriber still receives the current folder once it has been
    /// set.
    /// </summary>
    private readonly ISubject<OneHubFaxFolder> _faxFolderChanged = new ReplaySubject<OneHubFaxFolder>(1);
    private readonly ISubject<string> _nameChanged = new ReplaySubject<string>(1);

    public IObservable<OneHubFaxFolder> FaxFolderChanged => _faxFolderChanged.AsObservable();
    public IObservable<string> NameChanged => _nameChanged.AsObservable();

    public string ChatId { get; set; }
    public OneHubFaxFolder FaxFolder
    {
        get => _faxFolder;
        set
        {
            // Unchanged values raise nothing; on a new entry, setting Archive, the enum's default,
            // emits nothing.
            if (Equals(_faxFolder, value))
            {
                return;
            }

            _faxFolder = value;
            _faxFolderChanged.OnNext(value);
        }
    }

    public string GroupId { get; set; }
    public string GroupName { get; set; }
    public string Id { get; set; }
    public string Name
    {
        get => _name;
        set
        {
            // A new entry's name is null, so the first non-null name is always emitted.
            if (Equals(_name, value))
            {
                return;
            }

            _name = value;
            _nameChanged.OnNext(value);
        }
    }

    public bool Partial { get; set; }
    public OneHubRemoteParticipant RemoteParticipant { get; set; }
    public DateTime Timestamp { get; set; }
}
