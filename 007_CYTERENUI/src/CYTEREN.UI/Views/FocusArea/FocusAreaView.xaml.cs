/*
 * Connects the focus-area view to its view model with ReactiveUI bindings that exist only while
 * the view is activated. Commands go to the buttons, and one-way bindings push names, presence,
 * phone, notification and redirection state into the controls. Child controls are handed nested
 * view models. Two-way bindings keep the popup toggle buttons and the view model's popup-open
 * flags in step. Everything is undone again on deactivation.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.Controls;
using CYTEREN.UI.ViewModels.FocusArea;
using CYTEREN.UI.ViewModels.FocusArea.Controls;
using CYTEREN.UI.ViewModels.FocusArea.Controls.Base;
using CYTEREN.UI.ViewModels.OwnPresence;
using Visibility = System.Windows.Visibility;

namespace CYTEREN.UI.Views.FocusArea;

public partial class FocusAreaView
{
  /// <summary>
  /// InitializeComponent has to run first, because it creates the named controls that the bindings
  /// below reach through the view.
  /// </summary>
  public FocusAreaView()
  {
    InitializeComponent();

    // Each binding is passed to DisposeWith, so all of them are disposed when the view
    // deactivates. A binding left out of this would keep its subscription to the view model alive.
    this.WhenActivated(disposable =>
    {
      this.BindCommand(ViewModel, viewModel => viewModel.CommandToggleDnd, view => view.ButtonToggleDnd)
        .DisposeWith(disposable);

      this.BindCommand(ViewModel, viewModel => viewModel.CommandClearNotifications, view => view.ButtonClearNotifications)
        .DisposeWith(disposable);

      this.BindCommand(ViewModel, viewModel => viewModel.CommandLogout, view => view.ButtonLogout)
        .DisposeWith(disposable);

      // The child control gets the nested view model as its own ViewModel and does its own binding
      // to it.
      this.OneWayBind(ViewModel, viewModel => viewModel.OwnPresenceViewModel, view => view.ControlOwnPresence.ViewModel)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.OwnName, view => view.TextBlockName.Text)
        .DisposeWith(disposable);

      // ReactiveUI follows the whole property chain here, so the image updates when either
      // OwnPresenceViewModel or its ChatPresenceImage changes.
      this.OneWayBind(ViewModel, viewModel => viewModel.OwnPresenceViewModel.ChatPresenceImage, view => view.ImageChatPresenceImage.Source)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.ChatPresenceMessage, view => view.TextBlockChatPresenceMessage.Text)
        .DisposeWith(disposable);

      // The same message feeds both the text and the tooltip, so the full message also shows on
      // hover.
      this.OneWayBind(ViewModel, viewModel => viewModel.ChatPresenceMessage, view => view.TextBlockChatPresenceMessage.ToolTip)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.FriendlyPrimaryPhoneName, view => view.TextBlockPrimaryPhone.Text)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.SelectedSignalPhoneNumber, view => view.TextBlockSignalPhoneNumber.Text)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.SelectedSignalPhoneNumberGroupName, view => view.TextBlockSignalPhoneNumberGroupName.Text)
        .DisposeWith(disposable);

      // One flag drives the icon, the group name and the separator below. Collapsed takes them out
      // of the layout so they leave no gap.
      this.OneWayBind(ViewModel, viewModel => viewModel.SelectedSignalPhoneNumberGroupVisible, view => view.ImageSignalPhoneNumberGroupIcon.Visibility, visible => visible ? Visibility.Visible : Visibility.Collapsed)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.SelectedSignalPhoneNumberGroupVisible, view => view.TextBlockSignalPhoneNumberGroupName.Visibility, visible => visible ? Visibility.Visible : Visibility.Collapsed)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.SelectedSignalPhoneNumberGroupVisible, view => view.TextBlockSignalPhoneNumberGroupSeparator.Visibility, visible => visible ? Visibility.Visible : Visibility.Collapsed)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.Notifications, view => view.ItemsControlNotifications.ItemsSource)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.ChatStatusPresetsViewModel, view => view.ControlChatStatusPresets.ViewModel)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.PhonesViewModel, view => view.ControlPhones.ViewModel)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.SimpleSignalPhoneNumbersViewModel, view => view.ControlDisplayNumber.ViewModel)
        .DisposeWith(disposable);

      // The redirections toggle can only be clicked while redirection is granted.
      this.OneWayBind(ViewModel, viewModel => viewModel.IsRedirectionGranted, view => view.ToggleButtonOwnAlwaysRedirections.IsEnabled)
        .DisposeWith(disposable);

      // Redirection count 0 gives Hidden, and 2 gives Visible. Unlike the group elements, Hidden
      // keeps the grid's layout space.
      this.OneWayBind(ViewModel, viewModel => viewModel.EnabledOwnAlwaysRedirections, view => view.GridActiveOwnAlwaysRedirections.Visibility, enabledOwnAlwaysRedirections => enabledOwnAlwaysRedirections > 0 ? Visibility.Visible : Visibility.Hidden)
        .DisposeWith(disposable);

      // The count is shown as its number, so 2 displays as "2".
      this.OneWayBind(ViewModel, viewModel => viewModel.EnabledOwnAlwaysRedirections, view => view.TextBlockActiveOwnAlwaysRedirections.Text)
        .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.OwnAlwaysRedirectsViewModel, view => view.ControlOwnAlwaysRedirections.ViewModel)
        .DisposeWith(disposable);

      // With a two-way binding, clicking the toggle opens the popup through the view model.
      // Clearing the flag in the view model unchecks the toggle.
      this.Bind(ViewModel, viewModel => viewModel.IsChatStatusPresetsPopupOpen, view => view.ToggleButtonChatStatus.IsChecked)
        .DisposeWith(disposable);

      this.Bind(ViewModel, viewModel => viewModel.IsPhonesPopupOpen, view => view.ToggleButtonPhones.IsChecked)
        .DisposeWith(disposable);

      this.Bind(ViewModel, viewModel => viewModel.IsSignalPhoneNumberPopupOpen, view => view.ToggleButtonSignalPhoneNumber.IsChecked)
        .DisposeWith(disposable);

      this.Bind(ViewModel, viewModel => viewModel.IsOwnAlwaysRedirectionsPopupOpen, view => view.ToggleButtonOwnAlwaysRedirections.IsChecked)
        .DisposeWith(disposable);

      // DataContext follows ViewModel, so ordinary WPF bindings that resolve against DataContext
      // see the same view model.
      this.WhenAnyValue(x => x.ViewModel)
        .BindTo(this, x => x.DataContext)
        .DisposeWith(disposable);
    });
  }
}
