/*
 * Presents one redirect to the UI by wrapping it in a proxy and mirroring the proxy's target,
 * timeout, enabled and visible values into read-only reactive properties. The toggle command reads
 * the current IsEnabled and asks the redirect service, by redirect id, to switch it the other way.
 * Nothing here sets IsEnabled directly, so the UI changes only when the proxy reports the new
 * state. The subscriptions, the command and the proxy are owned here and released together on
 * dispose.
 */
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using CYTEREN.UI.Models;
using CYTEREN.Utils.Extensions;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Services.Redirect;
using Splat;
using CYTEREN.UI.Models.Proxies;

namespace CYTEREN.UI.ViewModels.Widgets.Redirects.Controls;

public class RedirectViewModel : DisposableReactiveObject
{
    #region private fields
    private bool _disposed;
    /// <summary>
    /// Taken from the constructor argument or, when that is null, from the Splat locator.
    /// </summary>
    private readonly IOneHubRedirectService _oneHubRedirectService;
    private readonly OneHubRedirectProxy _redirectProxy;
    /// <summary>
    /// Copied from the redirect at construction and used as the key for every enable or disable
    /// call.
    /// </summary>
    private readonly string _redirectId;
    #endregion

    #region public properties

    [ObservableAsProperty]
    public string? Destination { get; }
    [ObservableAsProperty]
    public TimeSpan Timeout { get; }
    [ObservableAsProperty]
    public bool IsEnabled { get; }
    [ObservableAsProperty]
    public bool Visible { get; }

    public OneHubRedirectType RedirectType => _redirectProxy.RedirectType;

    public string? PhoneNumber => _redirectProxy.PhoneNumber;

    public bool IsGroupRedirect => _redirectProxy.IsGroupRedirect;

    public ReactiveCommand<Unit, Unit> ToggleRedirectionCommand { get; }
    #endregion

    /// <summary>
    /// Holds the four property subscriptions so Dispose can end them in one call.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();

    public RedirectViewModel(OneHubRedirect redirect, IOneHubRedirectService? oneHubRedirectService = null, IScheduler? scheduler = null)
    {
        _oneHubRedirectService = oneHubRedirectService ?? Locator.Current.GetService<IOneHubRedirectService>()!;
        _redirectProxy = new OneHubRedirectProxy(redirect);
        _redirectId = redirect.RedirectId;

        // Each pipeline below observes one proxy property and feeds the matching
        // ObservableAsProperty; only the target is first mapped to display text.
        this.WhenAnyValue(x => x._redirectProxy.RedirectTarget)
            .Select(DetermineDestination)
            .ToPropertyEx(this, x => x.Destination)
            .DisposeWith(_cleanUp);
        this.WhenAnyValue(x => x._redirectProxy.Timeout)
            .ToPropertyEx(this, x => x.Timeout)
            .DisposeWith(_cleanUp);
        this.WhenAnyValue(x => x._redirectProxy.IsEnabled)
            .ToPropertyEx(this, x => x.IsEnabled)
            .DisposeWith(_cleanUp);
        this.WhenAnyValue(x => x._redirectProxy.Visible)
            .ToPropertyEx(this, x => x.Visible)
            .DisposeWith(_cleanUp);

        ToggleRedirectionCommand = ReactiveCommand.CreateFromTask(ToggleRedirectAsync);
    }

    /// <summary>
    /// Makes no service call when the requested state already matches IsEnabled, e.g. enable true
    /// while enabled returns at once.
    /// </summary>
    public async Task SetRedirectAsync(bool enable)
    {
        if (enable == IsEnabled)
        {
            return;
        }

        if (enable)
        {
            await _oneHubRedirectService.EnableRedirectAsync(_redirectId);
        }
        else
        {
            await _oneHubRedirectService.DisableRedirectAsync(_redirectId);
        }
    }

    /// <summary>
    /// IsEnabled is read at the moment the command runs, so when it is false this calls
    /// SetRedirectAsync(true).
    /// </summary>
    private async Task ToggleRedirectAsync()
    {
        var enable = !IsEnabled;
        await SetRedirectAsync(enable);
    }

    #region private methods
    /// <summary>
    /// A phone number target shows the number, a voicemail target shows the mailbox name, and any
    /// other target type yields an empty string.
    /// </summary>
    private string DetermineDestination(OneHubRedirectTarget redirectTarget)
    {
        var destination = redirectTarget.RedirectTargetType switch
        {
            OneHubRedirectTargetType.Phonenumber => redirectTarget.PhoneNumber,
            OneHubRedirectTargetType.Voicemail => redirectTarget.Mailbox.Name,
            _ => string.Empty,
        };
        return destination;
    }

    /// <summary>
    /// The _disposed flag stops repeated calls from disposing the owned objects twice, while the
    /// base class is still called each time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                ToggleRedirectionCommand?.Dispose();
                _redirectProxy?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
    #endregion
}
