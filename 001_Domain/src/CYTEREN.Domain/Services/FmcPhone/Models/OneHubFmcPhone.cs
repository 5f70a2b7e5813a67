/*
 * An FMC phone whose enabled state and number announce each real change through observables
 * replaying the latest value; delay, keypress confirmation and schedules are plain.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.Domain.Services.FmcPhone.Models;

public class OneHubFmcPhone
{
    private bool _enabled;
    private string _number;

    private readonly ISubject<bool> _enabledChanged = new ReplaySubject<bool>(1);
    private readonly ISubject<string> _numberChanged = new ReplaySubject<string>(1);

    public IObservable<bool> EnabledChanged => _enabledChanged.AsObservable();
    public IObservable<string> NumberChanged => _numberChanged.AsObservable();

    public bool ConfirmByKeypress { get; set; }
    public int Delay { get; set; }
    public bool Enabled
    {
        get => _enabled;
        set
        {
            // Unchanged values raise nothing; a new phone is disabled, so setting false first
            // emits nothing.
            if (Equals(_enabled, value))
            {
                return;
            }

            _enabled = value;
            _enabledChanged.OnNext(value);
        }
    }

    public List<OneHubFmcPhoneSchedule> FmcPhoneSchedules { get; set; }
    public string Id { get; set; }
    public string Number
    {
        get => _number;
        set
        {
            // Strings compare by value; the first non-null number is always emitted.
            if (Equals(_number, value))
            {
                return;
            }

            _number = value;
            _numberChanged.OnNext(value);
        }
    }

}
