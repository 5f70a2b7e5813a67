/*
 * Provides the shared shape of focus-area notifications. The non-generic base exposes display data
 * and a removal hook that does nothing, and the generic base ties that hook to a concrete
 * notification and the notification service. Subclasses fill Title, ImageUri and Timestamp in
 * their constructors, and CommandRemoveNotification removes the wrapped notification through the
 * service.
 */
using System.Reactive;
using NLog;
using ReactiveUI;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.UI.Models;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Notifications.Models;

namespace CYTEREN.UI.ViewModels.FocusArea.Controls.Base;

public abstract class NotificationViewModel : DisposableReactiveObject
{
    public string Title { get; protected set; }
    public Uri ImageUri { get; protected set; }
    public DateTime Timestamp { get; protected set; }
    /// <summary>
    /// Virtual and not assigned here, so it stays null unless a subclass sets it.
    /// </summary>
    public virtual IObservable<bool> CloseAfterActionExecuted { get; protected set; }
    
    /// <summary>
    /// Empty in the non-generic base so that code holding the base type can call it on any
    /// notification.
    /// </summary>
    public virtual void RemoveNotification() { }
}

public abstract class NotificationViewModel<TNotification> : NotificationViewModel where TNotification : INotification
{
    protected readonly INotificationService NotificationService;
    private bool _disposed;
    
    protected readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    protected TNotification Notification { get; }
    public ReactiveCommand<Unit, Unit> CommandRemoveNotification { get; }

    protected NotificationViewModel(TNotification notification, INotificationService? notificationService = null)
    {
        // Falls back to the Splat locator when no service is passed in.
        NotificationService = notificationService ?? Locator.Current.GetService<INotificationService>();
        Notification = notification;
        // Created in the base constructor, so subclass constructors can already wire their own
        // commands to it.
        CommandRemoveNotification = ReactiveCommand.Create(RemoveNotification);
    }

    public override void RemoveNotification()
    {
        NotificationService.RemoveNotification(Notification);
    }
    
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                CommandRemoveNotification?.Dispose();
            }
            
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
