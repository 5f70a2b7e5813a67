using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Widgets.SignalPhoneNumbers;

namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

/// <summary>
/// Represents a view model for managing signal phone numbers in a simple list format.
/// </summary>
public class SimpleSignalPhoneNumbersViewModel : DisposableReactiveObject
{
    /// <summary>
    /// Every subscription made in the constructor is added here and ended together in Dispose.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();
    private readonly ReadOnlyObservableCollection<SignalPhoneNumberViewModel> _signalPhoneNumbers;
    private readonly IOneHubGroupService _groupService;
    private readonly IOneHubMeService _oneHubMeService;
    /// <summary>
    /// ReplaySubject(1) so a late subscriber still gets the latest selection signal.
    /// </summary>
    private readonly ReplaySubject<Unit> _signalPhoneNumberSetSubject = new(1);
    private bool _disposed;
    


    /// <summary>
    /// Initializes an instance of the <see cref="SimpleSignalPhoneNumbersViewModel" /> type.
    /// </summary>
    public SimpleSignalPhoneNumbersViewModel(
        IOneHubMeService oneHubMeService = null,
        IOneHubGroupService groupService = null,
        IScheduler scheduler = null)
    {
        _oneHubMeService = ValidateUtils.EnsureService<IOneHubMeService>(oneHubMeService);
        _groupService = ValidateUtils.EnsureService<IOneHubGroupService>(groupService);

        // Only visible numbers are listed, and a group name is fetched per number. Sort key 0 is
        // for numbers whose GroupVisible is false, 1 for true or null, and 2 for withheld numbers,
        // then DisplayNumber. So withheld numbers always come last.
        _oneHubMeService.ConnectSignalPhoneNumbers()

        // Filter (Filter Change Sets)
        .Filter(signalPhoneNumber => signalPhoneNumber.Visible)

        // Transform (Transform Change Sets so that our Model is presentable by the View)
        .TransformAsync(CreateSignalPhoneNumberViewModelAsync)

        // Sort & Re-Sort (Sorting for the ListBox that depicts the SignalPhoneNumbers)
        .Sort(
            SortExpressionComparer<SignalPhoneNumberViewModel>.Ascending(vm => vm.IsWithheld ? 2 : (vm.GroupVisible != false ? 1 : 0))
            .ThenByAscending(vm => vm.DisplayNumber),
            resetThreshold: 50)

        // Observe on Main Thread Scheduler in Rx World so that we don't have to worry about UI Threads
        .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)

        // Bind (Bind data to our Observable Collection)
        .Bind(out _signalPhoneNumbers)

        // DisposeMany (Dispose removed view models)
        .DisposeMany()
        .Subscribe()

        // Cleanup
        .DisposeWith(_cleanUp);

        // Null selections are ignored. Selecting the already selected item raises no change, so it
        // is not set again. Without an injected scheduler the work runs on the task pool.
        this
        .WhenAnyValue(x => x.SelectedSignalPhoneNumber)
        .WhereNotNull()
        .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
        .Subscribe(SetSignalPhoneNumberAsync)
        .DisposeWith(_cleanUp);
    }



    /// <summary>
    /// Gets the collection of signal phone numbers.
    /// </summary>
    public ReadOnlyObservableCollection<SignalPhoneNumberViewModel> SignalPhoneNumbers => _signalPhoneNumbers;

    /// <summary>
    /// Gets or sets the selected signal phone number.
    /// </summary>
    [Reactive]
    public SignalPhoneNumberViewModel SelectedSignalPhoneNumber { get; set; }

    /// <summary>
    /// Observable stream triggered when a signal phone number has been set.
    /// </summary>
    public IObservable<Unit> SignalPhoneNumberSet => _signalPhoneNumberSetSubject.AsObservable();



    /// <summary>
    /// A number without a group gets an empty group name and no service lookup.
    /// </summary>
    private async Task<SignalPhoneNumberViewModel> CreateSignalPhoneNumberViewModelAsync(OneHubSignalPhoneNumber signalPhoneNumber)
    {
        if (string.IsNullOrEmpty(signalPhoneNumber.GroupId))
        {
            return new SignalPhoneNumberViewModel(signalPhoneNumber, string.Empty);
        }
        else
        {
            var groupName = await _groupService.GetGroupNameAsync(signalPhoneNumber.GroupId);
            return new SignalPhoneNumberViewModel(signalPhoneNumber, groupName);
        }
    }

    private void SetSignalPhoneNumberAsync(SignalPhoneNumberViewModel signalPhoneNumberViewModel)
    {
        // This is not awaited. SignalPhoneNumberSet fires right after the request is issued,
        // before the service has confirmed it.
        _oneHubMeService.SetSignalPhoneNumberAsync(signalPhoneNumberViewModel.OneHubSignalPhoneNumberProxy.Id);
        _signalPhoneNumberSetSubject.OnNext(Unit.Default);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
                _signalPhoneNumberSetSubject.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
