/*
 * Lists the user's phones in sorted order and makes the chosen one the primary phone. The
 * constructor turns the service's phone change sets into a fresh list on every change and
 * publishes it as Phones on the UI scheduler. A second subscription watches SelectedPhone and, on
 * the task pool, asks the service to make that phone primary and then signals PrimaryPhoneSet.
 * Both subscriptions are held in _cleanUp until disposal.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Utils;

namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

/// <summary>
/// Represents a view model for managing phone selection and primary phone settings.
/// </summary>
public class PhonesViewModel : DisposableReactiveObject
{
    private readonly CompositeDisposable _cleanUp = new();
    private readonly IOneHubMeService _oneHubMeService;
    /// <summary>
    /// Buffer size 1 replays the latest signal to subscribers that attach after it fired.
    /// </summary>
    private readonly ReplaySubject<Unit> _primaryPhoneSetSubject = new(1);
    private bool _disposed;
    


    /// <summary>
    /// Initializes an instance of the <see cref="PhonesViewModel" /> type.
    /// </summary>
    public PhonesViewModel(IOneHubMeService oneHubMeService = null, IScheduler scheduler = null)
    {
        _oneHubMeService = ValidateUtils.EnsureService<IOneHubMeService>(oneHubMeService);

        // Sorting on a bool in descending order puts softphones first, so a softphone lands ahead
        // of every other phone whatever its friendly id; ties are then ordered by friendly id.
        _oneHubMeService
        .ConnectPhones()
            .ToCollection()
            .Select(phones => phones
                .OrderByDescending(p => PhoneUtils.IsSoftphone(p.Name))
                .ThenBy(p => PhoneUtils.GetFriendlyPhoneId(p.Name))
                .ToList())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.Phones)
            .DisposeWith(_cleanUp);

        // WhereNotNull means clearing the selection sends no request to the service.
        this
            .WhenAnyValue(x => x.SelectedPhone)
            .WhereNotNull()
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(SetPrimaryPhoneAsync)
            .DisposeWith(_cleanUp);
    }



    /// <summary>
    /// The currently selected phone.
    /// </summary>
    [Reactive]
    public OneHubPhone SelectedPhone { get; set; }

    /// <summary>
    /// Gets the collection of phones.
    /// </summary>
    [ObservableAsProperty]
    public IReadOnlyList<OneHubPhone> Phones { get; }

    /// <summary>
    /// Observable stream triggered when the primary phone has been set.
    /// </summary>
    public IObservable<Unit> PrimaryPhoneSet => _primaryPhoneSetSubject.AsObservable();



    private void SetPrimaryPhoneAsync(OneHubPhone phone)
    {
        if (phone == null)
        {
            return;
        }

        Tracking.TrackMetrics("FocusArea", "SetPrimaryPhone");
        // The returned task is not awaited, so PrimaryPhoneSet fires as soon as the request is
        // issued, not when it finishes.
        _oneHubMeService.SetPrimaryPhoneAsync(phone.Id);
        _primaryPhoneSetSubject.OnNext(Unit.Default);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Disposing the subscriptions before the subject stops the selection pipeline from
                // calling OnNext on a disposed subject.
                _cleanUp.Dispose();
                _primaryPhoneSetSubject.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
