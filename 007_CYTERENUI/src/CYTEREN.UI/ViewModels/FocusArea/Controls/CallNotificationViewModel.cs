/*
 * Presents a call notification with its title, a telephone icon and its timestamp, and offers a
 * command that dials the notification's number. When a call completes, the same command result
 * feeds two subscriptions: one runs the base class's remove-notification command and the other
 * pushes true to CloseAfterActionExecuted so the hosting area can close. Both subscriptions, the
 * subject and the command are released in Dispose.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Notifications.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.FocusArea.Controls.Base;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.UI.Models;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Splat;
namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

public class CallNotificationViewModel : NotificationViewModel<CallNotification>
{
    #region Fields

    private readonly IPhoneService _phoneService;
    private bool _disposed;
    private readonly IDisposable _placeCallRemoveNotificationSubscribe;
    private readonly IDisposable _placeCallCloseFocusAreaSubscribe;
    private readonly Subject<bool> _closeAfterActionExecuted;

    #endregion

    #region Properties

    public override IObservable<bool> CloseAfterActionExecuted => Observable.AsObservable(_closeAfterActionExecuted);

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandPlaceCall { get; }

    #endregion

    #region Ctor

    public CallNotificationViewModel(
        CallNotification callNotification,
        IPhoneService? phoneService = null,
        INotificationService? notificationService = null) : base(callNotification, notificationService)
    {
        // An injected phone service wins; otherwise the service is resolved from the Splat
        // locator.
        _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();
        _closeAfterActionExecuted = new Subject<bool>();
        Title = callNotification.Title;
        ImageUri = ImageManager.GetImageUri("telephone.svg", ImageCategory.Common);
        Timestamp = callNotification.Timestamp;

        CommandPlaceCall = ReactiveCommand.CreateFromTask(PlaceCallAsync);
        // Each completed call is piped into CommandRemoveNotification. If PlaceCallAsync throws,
        // the command reports it through ThrownExceptions and emits no result, so the notification
        // stays and nothing is closed.
        _placeCallRemoveNotificationSubscribe = CommandPlaceCall.InvokeCommand(CommandRemoveNotification);
        // A plain Subject does not replay, so only observers subscribed before the call completes
        // receive the close signal.
        _placeCallCloseFocusAreaSubscribe = CommandPlaceCall.Subscribe(_ => _closeAfterActionExecuted.OnNext(true));
    }

    #endregion

    #region Methods

    private async Task PlaceCallAsync()
    {
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("PlaceCall", objParameter: "FocusArea");
        // Dials the notification's number with PhoneNumberSource.Custom. Both string arguments are
        // passed empty.
        await _phoneService.PlaceCallWithPhoneAsync(Notification.Number, string.Empty, PhoneNumberSource.Custom, "");
    }

    protected override void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls release the resources only once, while the base
        // Dispose is still called every time.
        if (!_disposed)
        {
            if (disposing)
            {
                _placeCallRemoveNotificationSubscribe?.Dispose();
                _placeCallCloseFocusAreaSubscribe?.Dispose();
                _closeAfterActionExecuted?.Dispose();
                CommandPlaceCall?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
    #endregion
}
