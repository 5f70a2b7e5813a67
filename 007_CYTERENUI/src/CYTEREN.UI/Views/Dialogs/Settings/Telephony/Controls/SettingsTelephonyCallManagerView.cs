/*
 * Keeps the call manager checkbox in two-way sync with the view model's
 * SetWindowToForegroundOnCall flag for as long as the control is active.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls
{
  public partial class SettingsTelephonyCallManagerView : ReactiveUserControl<SettingsTelephonyCallManagerViewModel>
  {
    public SettingsTelephonyCallManagerView()
    {
      InitializeComponent();

      this.WhenActivated(disposable =>
      {

        // The binding is disposed with the activation scope, so it stops updating once the control
        // deactivates.
        this.Bind(ViewModel,
          viewModel => viewModel.SetWindowToForegroundOnCall,
          view => view.CheckBoxSetWindowToForegroundOnCall.IsChecked)
          .DisposeWith(disposable);
      });
    }
  }
}
