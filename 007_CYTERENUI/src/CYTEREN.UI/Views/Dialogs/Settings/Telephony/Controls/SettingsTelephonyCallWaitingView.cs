/*
 * Keeps the call waiting checkbox in two-way sync with the view model's CallWaitingEnabled flag
 * for as long as the control is active.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls
{
  public partial class SettingsTelephonyCallWaitingView : ReactiveUserControl<SettingsTelephonyCallWaitingViewModel>
  {
    public SettingsTelephonyCallWaitingView()
    {
      InitializeComponent();

      this.WhenActivated(disposable =>
      {

        // Ticking the box writes CallWaitingEnabled, and view model changes update the box, until
        // deactivation disposes the binding.
        this.Bind(ViewModel,
          viewModel => viewModel.CallWaitingEnabled,
          view => view.CheckBoxCallWaitingEnabled.IsChecked)
          .DisposeWith(disposable);
      });
    }
  }
}
