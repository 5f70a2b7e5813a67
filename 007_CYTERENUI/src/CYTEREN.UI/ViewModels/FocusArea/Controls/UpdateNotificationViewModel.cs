/*
 * Represents an update notification in the focus area: it shows the notification title with the
 * update icon and offers a command that opens the About dialog. Running that command also triggers
 * the base remove command, so the notification is removed once the dialog has been requested.
 */
using System.Reactive;
using ReactiveUI;
using Splat;

using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Notifications.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs;
using CYTEREN.UI.ViewModels.FocusArea.Controls.Base;

namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

public class UpdateNotificationViewModel : NotificationViewModel<UpdateNotification>
{
    private readonly IDialogService _dialogService;
    private bool _disposed;

    private readonly IDisposable _showAboutDialogSubscribe;
    public ReactiveCommand<Unit, Unit> CommandShowAboutDialog { get; }

    public UpdateNotificationViewModel(
        UpdateNotification notification,
        INotificationService? notificationService = null,
        IDialogService? dialogService = null) :
        base(notification, notificationService)
    {
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

        Title = notification.Title;
        ImageUri = ImageManager.GetImageUri("update.svg", ImageCategory.Common);

        CommandShowAboutDialog = ReactiveCommand.Create(ShowAboutDialog);
        // InvokeCommand runs CommandRemoveNotification after each execution of
        // CommandShowAboutDialog, provided the remove command can execute; the returned
        // subscription is kept so that Dispose can break the link.
        _showAboutDialogSubscribe = CommandShowAboutDialog.InvokeCommand(CommandRemoveNotification);
    }

    private void ShowAboutDialog()
    {
        // Opens the About dialog through the dialog service, passing the view model name as the
        // string argument.
        _dialogService.Show<AboutViewModel>("AboutViewModel");
    }


    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The link is disposed before the command it listens to, and the base then
                // disposes the remove command.
                _showAboutDialogSubscribe?.Dispose();
                CommandShowAboutDialog?.Dispose();
            }

            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
