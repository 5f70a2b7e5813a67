/*
 * Code-behind for a telephony settings control that two-way binds the view model's missed-call and
 * missed-group-call notification flags to two check boxes, so ticking a box updates the view model
 * and the reverse.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls;

public partial class SettingsTelephonyNotificationsView : ReactiveUserControl<SettingsTelephonyNotificationsViewModel>
{
  /// <summary>
  ///   Initialisiert eine neue Instanz der <see cref="SettingsTelephonyNotificationsView" /> Klasse.
  /// </summary>
  public SettingsTelephonyNotificationsView()
  {
    InitializeComponent();

    // The bindings are created on each activation and disposed on deactivation, so no subscription
    // outlives the control while it is inactive.
    this.WhenActivated(disposable =>
    {
      this.Bind(ViewModel, viewModel => viewModel.ShowMissedCallNotification, view => view.CheckBoxShowMissedCallNotification.IsChecked)
          .DisposeWith(disposable);
      this.Bind(ViewModel, viewModel => viewModel.ShowMissedGroupCallNotification, view => view.CheckBoxShowMissedGroupCallNotification.IsChecked)
          .DisposeWith(disposable);
    });
  }
}
