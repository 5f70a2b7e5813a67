/*
 * Wraps one FMC phone in a proxy and mirrors the proxy's Number and Enabled values into the
 * bindable Number and IsActive properties on the UI scheduler. CommandToggleFmcPhone asks the FMC
 * phone service to enable or disable the phone, depending on the proxy's current Enabled state.
 * Dispose releases the proxy, both mirroring subscriptions and the command.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using CYTEREN.Domain.Services.FmcPhone;
using CYTEREN.Domain.Services.FmcPhone.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;

using Splat;

using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Widgets.FmcPhones.Controls;

public class FmcPhoneViewModel : DisposableReactiveObject
{
    private readonly IOneHubFmcPhoneService _oneHubFmcPhoneService;
    private readonly IDisposable? _cleanUp;
    private bool _disposed;

    [ObservableAsProperty]
    public string? Number { get; }

    [ObservableAsProperty]
    public bool IsActive { get; }

    public OneHubFmcPhoneProxy OneHubFmcPhoneProxy { get; }

    public ReactiveCommand<Unit, Unit> CommandToggleFmcPhone { get; }

    public FmcPhoneViewModel(OneHubFmcPhone oneHubFmcPhone, IOneHubFmcPhoneService? oneHubFmcPhoneService = null, IScheduler? scheduler = null)
    {
        _oneHubFmcPhoneService = oneHubFmcPhoneService ?? Locator.Current.GetService<IOneHubFmcPhoneService>()!;
        OneHubFmcPhoneProxy = new(oneHubFmcPhone);

        // WhenAnyValue emits the current value on subscription and again on each change of the
        // proxy property, so Number and IsActive hold values from the start.
        IDisposable numberSubscribe = this.WhenAnyValue(x => x.OneHubFmcPhoneProxy.Number)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.Number);

        IDisposable isActiveSubscribe = this.WhenAnyValue(x => x.OneHubFmcPhoneProxy.Enabled)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsActive);

        CommandToggleFmcPhone = ReactiveCommand.CreateFromTask(ToggleFmcPhoneAsync);

        _cleanUp = Disposable.Create(() =>
        {
            isActiveSubscribe.Dispose();
            numberSubscribe.Dispose();
        });
    }

    /// <summary>
    /// The branch reads Enabled at the moment the command runs: an enabled phone is disabled and
    /// any other is enabled. The method itself never sets IsActive; that changes only when the
    /// proxy's Enabled value changes.
    /// </summary>
    private async Task ToggleFmcPhoneAsync()
    {
        if (OneHubFmcPhoneProxy.Enabled)
        {
            await _oneHubFmcPhoneService.DisableFmcPhoneAsync(OneHubFmcPhoneProxy.Id);
        }
        else
        {
            await _oneHubFmcPhoneService.EnableFmcPhoneAsync(OneHubFmcPhoneProxy.Id);
        }
    }

    /// <summary>
    /// The proxy is disposed along with the subscriptions that observe it, and the _disposed flag
    /// keeps a second call from releasing them again.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                OneHubFmcPhoneProxy?.Dispose();
                _cleanUp?.Dispose();
                CommandToggleFmcPhone?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
