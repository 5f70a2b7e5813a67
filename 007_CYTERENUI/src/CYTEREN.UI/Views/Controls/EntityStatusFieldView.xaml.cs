/*
 * Shows an entity's name and additional info, and turns mouse clicks, context-menu requests and
 * hover buttons into view-model commands. All subscriptions and bindings are created inside
 * WhenActivated and disposed with that activation scope, so they exist only while the control is
 * active. Single and double clicks are filtered through HasCommand, so clicking an element that
 * has its own command does not also fire the row-level command.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.Utils;

namespace CYTEREN.UI.Views.Controls;

public partial class EntityStatusFieldView : ReactiveUserControl<EntityStatusFieldViewModel>
{
    public EntityStatusFieldView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Right-click opening hands the event and the view model's entries to
            // ContextMenuHelper, and the returned task is passed to Await.
            this.Events()
                .ContextMenuOpening
                .Subscribe(e => ContextMenuHelper.ShowContextMenuAsync(e, this, ViewModel?.ContextMenuEntries).Await())
                .DisposeWith(disposable);

            // Single click runs CommandSingleClick only when the view model enables it. With a
            // null view model the ?? false keeps the click inert.
            this.Events()
                .PreviewMouseLeftButtonUp
                .Where(e => !HasCommand(e.OriginalSource) && (ViewModel?.IsSingleClickExecuteActive ?? false))
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel, x => x.CommandSingleClick)
                .DisposeWith(disposable);

            // Double click runs PlaceCallCommand with string.Empty as its parameter, and only when
            // the view model enables double-click execution.
            this.Events()
                .PreviewMouseDoubleClick
                .Where(e => !HasCommand(e.OriginalSource) && (ViewModel?.IsDoubleClickExecuteActive ?? false))
                .Select(_ => string.Empty)
                .InvokeCommand(ViewModel, x => x.PlaceCallCommand)
                .DisposeWith(disposable);

            // The menu button only reacts when a ContextMenu is already assigned to this control.
            ButtonOpenContextMenu
                .Events()
                .Click
                .Where(_ => ContextMenu != null)
                .Subscribe(_ => ContextMenuHelper.ShowContextMenuAsync(this, ViewModel?.ContextMenuEntries).Await())
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.PlaceCallCommand, view => view.ButtonPlaceCall)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.ShowRelatedChatCommand, view => view.ButtonChat)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.ForwardCallCommand, view => view.ButtonForward)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Name,
                    view => view.TextBlockName.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Name,
                    view => view.TextBlockName.ToolTip)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.AdditionalInfo,
                    view => view.TextBlockDescription.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.AdditionalInfo,
                    view => view.TextBlockDescription.ToolTip)
                .DisposeWith(disposable);
            // The menu button is enabled exactly when ContextMenuEntries is non-null, so an empty
            // collection still enables it.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.ContextMenuEntries,
                    view => view.ButtonOpenContextMenu.IsEnabled,
                    contextMenuEntries => contextMenuEntries != null)
                .DisposeWith(disposable);
            // The call button's tooltip shows the entity status view model's primary phone number.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.EntityStatusViewModel.PrimaryPhoneNumber,
                    view => view.ButtonPlaceCall.ToolTip)
                .DisposeWith(disposable);

            // Handle individual visibility of the different buttons
            this.WhenAnyValue(x => x.ViewModel.HidePlaceCallHoverButton)
                .Where(hideHoverButton => hideHoverButton)
                .Select(_ => Visibility.Collapsed)
                .BindTo(this, x => x.ButtonPlaceCall.Visibility)
                .DisposeWith(disposable);

            // Only a true flag passes the Where, so these bindings set Collapsed and leave
            // visibility as it is when the flag is false.
            this.WhenAnyValue(x => x.ViewModel.HideShowRelatedChatHoverButton)
                .Where(hideHoverButton => hideHoverButton)
                .Select(_ => Visibility.Collapsed)
                .BindTo(this, x => x.ButtonChat.Visibility)
                .DisposeWith(disposable);

            this.WhenAnyValue(x => x.ViewModel.HideForwardHoverButton)
                .Where(hideHoverButton => hideHoverButton)
                .Select(_ => Visibility.Collapsed)
                .BindTo(this, x => x.ButtonForward.Visibility)
                .DisposeWith(disposable);

            // DataContext follows ViewModel, so plain XAML bindings in the markup resolve against
            // the same view model.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }

    /// <summary>
    /// Returns true when the event's original source implements ICommandSource and has a non-null
    /// Command, such as a bound button. A TextBlock, or a button with no command, returns false.
    /// </summary>
    private static bool HasCommand(object obj)
    {
        return obj is ICommandSource {Command: { }};
    }
}
