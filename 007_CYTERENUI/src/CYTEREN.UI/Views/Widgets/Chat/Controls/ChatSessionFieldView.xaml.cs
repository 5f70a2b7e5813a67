/*
 * Displays one chat session entry with its status, subject, last message text and a new-message
 * dot. It also opens a context menu and runs the command that shows the related chat on a double
 * click.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.Helper;
using CYTEREN.UI.ViewModels.Widgets.Chat.Controls;

namespace CYTEREN.UI.Views.Widgets.Chat.Controls;

public partial class ChatSessionFieldView : ReactiveUserControl<ChatSessionFieldViewModel>
{
    public ChatSessionFieldView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // The view model's entries are read when the menu opens, so they always come from the
            // current view model.
            GridChatSessionField.Events().ContextMenuOpening
                .Select(e => e.ShowContextMenuAsync(GridChatSessionField, ViewModel?.ContextMenuEntries))
                .Subscribe()
                .DisposeWith(disposable);

            // Only a click whose ClickCount is 2 runs the command, so a single click does nothing
            // here.
            GridChatSessionField.Events().MouseLeftButtonDown
                .Where(e => e.ClickCount == 2)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel, x => x.CommandShowRelatedChat)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.EntityStatus, view => view.ControlEntityStatus.ViewModel)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.Subject, view => view.TextBlockSubject.Text)
                .DisposeWith(disposable);

            // Without a last message the text is empty.
            this.OneWayBind(ViewModel, viewModel => viewModel.LastChatMessage, view => view.TextBlockLastChatMessage.Text,
                    lastChatMessage => lastChatMessage?.MessageText ?? string.Empty)
                .DisposeWith(disposable);

            // The dot is collapsed, not just hidden, when there are no new messages.
            this.OneWayBind(ViewModel, viewModel => viewModel.HasNewMessages, view => view.EllipseNewMessages.Visibility,
                    hasNewMessages => hasNewMessages ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);
        });
    }
}
