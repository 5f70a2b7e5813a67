/*
 * Display data of one recorded call, where only Description reports its changes, through
 * DescriptionChanged.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.AudioRecord.Models;

public class OneHubAudioRecord
{
    private string _description;

    /// <summary>
    /// Keeping one value gives a late subscriber the latest description at once. Assigning the
    /// current value again, including null at first, sends nothing.
    /// </summary>
    private readonly ISubject<string> _descriptionChanged = new ReplaySubject<string>(1);

    public IObservable<string> DescriptionChanged => _descriptionChanged.AsObservable();

    public string Description
    {
        get => _description;
        set
        {
            if (Equals(_description, value))
            {
                return;
            }

            _description = value;
            _descriptionChanged.OnNext(value);
        }
    }

    public bool HasDistinctPhoneNumber { get; set; }
    public string Id { get; set; }
    public string PhoneNumber { get; set; }
    public DateTime StartTimestamp { get; set; }
}
