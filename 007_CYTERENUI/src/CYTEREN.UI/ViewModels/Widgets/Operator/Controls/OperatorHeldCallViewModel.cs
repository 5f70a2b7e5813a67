/*
 * Shows one held call with a duration that updates every second, and offers a command to resume
 * the call. The command asks the phone service to resume it by the participant id. The timer
 * subscription is held in _cleanUp, so Dispose stops the timer and also releases the proxy and the
 * command.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Various;
using CYTEREN.Utils.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Operator.Controls;

public class OperatorHeldCallViewModel : DisposableReactiveObject
{
    private          bool                _disposed;
    private readonly CompositeDisposable _cleanUp      = new CompositeDisposable();
    private readonly IPhoneService       _phoneService;
    [ObservableAsProperty] public    TimeSpan            CallDuration { get; }
    public            CallParticipantProxy CallParticipantProxy { get; }
    public            ReactiveCommand<Unit, Unit> CommandResumeCall { get; }

    public OperatorHeldCallViewModel(CallParticipant callParticipant, IPhoneService? phoneService = null, IScheduler? scheduler = null)
    {
        _phoneService        = phoneService ?? Locator.Current.GetService<IPhoneService>()!;
        CallParticipantProxy = new CallParticipantProxy(callParticipant);

        // Each tick computes local now minus the ConnectedTimestamp of the participant passed in;
        // the proxy is not used. A call connected 65 seconds ago therefore shows 1:05. The first
        // tick comes after one second, so CallDuration stays zero until then. A single scheduler
        // argument replaces both the timer scheduler and the UI scheduler.
        Observable.Interval(TimeSpan.FromSeconds(1), scheduler ?? RxApp.TaskpoolScheduler)
            .Select(_ => DateTime.Now - callParticipant.ConnectedTimestamp)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.CallDuration)
            .DisposeWith(_cleanUp);

        CommandResumeCall = ReactiveCommand.CreateFromTask(ResumeCallAsync);
    }

    private async Task ResumeCallAsync()
    {
        await _phoneService.ResumeAsync(CallParticipantProxy.CallParticipantId);
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                CallParticipantProxy?.Dispose();
                CommandResumeCall?.Dispose();
            }

            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
