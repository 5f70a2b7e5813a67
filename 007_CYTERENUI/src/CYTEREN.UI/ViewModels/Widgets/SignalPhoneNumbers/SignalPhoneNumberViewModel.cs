/*
 * Represents one signal phone number in a list. It wraps the domain record in a proxy and computes
 * a display string once at construction. It also mirrors the proxy's Enabled flag onto the main
 * thread as a read-only property, and offers a command that asks the me-service to make this
 * number the signal number. A service that is not passed in is taken from the Splat locator.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.SignalPhoneNumbers;

public class SignalPhoneNumberViewModel : DisposableReactiveObject
{
    #region Private Members

    private bool _disposed;
    private readonly IOneHubMeService _oneHubMeService;
    private readonly CompositeDisposable _cleanUp = new();

    #endregion
    
    #region Public Properties

    [ObservableAsProperty] public bool Enabled { get; }
    public string GroupName { get; }

    public bool GroupVisible => !string.IsNullOrEmpty(GroupName);
    
    /// <summary>
    /// An empty id or the id "0" marks a withheld number. SignalPhoneNumbersViewModel sorts such
    /// entries after all others.
    /// </summary>
    public bool IsWithheld => string.IsNullOrEmpty(OneHubSignalPhoneNumberProxy.Id) || OneHubSignalPhoneNumberProxy.Id == "0";

    public string DisplayNumber { get; }

    public OneHubSignalPhoneNumberProxy OneHubSignalPhoneNumberProxy { get; private set; }

    public ReactiveCommand<Unit, Unit> CommandSetSignalPhoneNumber { get; }

    #endregion

    #region Constructors

    public SignalPhoneNumberViewModel(OneHubSignalPhoneNumber oneHubSignalPhoneNumber, string groupName, IOneHubMeService oneHubMeService = null, IScheduler scheduler = null)
    {
        _oneHubMeService = oneHubMeService ?? Locator.Current.GetService<IOneHubMeService>();
        OneHubSignalPhoneNumberProxy = new OneHubSignalPhoneNumberProxy(oneHubSignalPhoneNumber);
        GroupName = groupName;

        // Example: country code 49, destination code 30 and subscriber 1234567 give "+49 30
        // 1234567". An empty id or the id "0" gives the localized withheld text instead.
        DisplayNumber = string.IsNullOrEmpty(oneHubSignalPhoneNumber.PhoneNumber.Id) || oneHubSignalPhoneNumber.PhoneNumber.Id == "0"
            ? LocalizationResource.SettingsTelephonySignalNumberWithHeld
            : $"+{oneHubSignalPhoneNumber.PhoneNumber.CountryCode} {oneHubSignalPhoneNumber.PhoneNumber.NationalDestinationCode} {oneHubSignalPhoneNumber.PhoneNumber.SubscriberNumber}";

        // The ObservableAsProperty attribute backs Enabled with this stream, so the view sees
        // proxy changes only after the hop to the UI scheduler. A supplied scheduler replaces that
        // hop.
        this.WhenAnyValue(x => x.OneHubSignalPhoneNumberProxy.Enabled)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.Enabled)
            .DisposeWith(_cleanUp);

        // Passes this entry's proxy id to the me-service. The command exposes the task's running
        // state and errors the way ReactiveCommand does.
        CommandSetSignalPhoneNumber = ReactiveCommand.CreateFromTask(SetSignalPhoneNumberAsync);
    }

    #endregion

    #region Private Methods

    private async Task SetSignalPhoneNumberAsync()
    {
        await _oneHubMeService.SetSignalPhoneNumberAsync(OneHubSignalPhoneNumberProxy.Id);
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                CommandSetSignalPhoneNumber?.Dispose();

                // The proxy is disposed here because the constructor created it, and the reference
                // is cleared afterwards.
                OneHubSignalPhoneNumberProxy?.Dispose();
                OneHubSignalPhoneNumberProxy = null;
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
