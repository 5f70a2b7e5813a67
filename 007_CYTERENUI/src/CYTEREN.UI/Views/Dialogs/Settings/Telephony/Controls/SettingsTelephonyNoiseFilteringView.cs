/*
 * Keeps the noise filtering checkbox in two-way sync with the view model's UseKiNoiseFiltering
 * flag for as long as the control is active.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls
{
  public partial class SettingsTelephonyNoiseFilteringView : ReactiveUserControl<SettingsTelephonyKiNoiseFilteringViewModel>
  {
    public SettingsTelephonyNoiseFilteringView()
    {
      InitializeComponent();

      this.WhenActivated(disposable =>
      {

        // Ticking the box writes UseKiNoiseFiltering, and view model changes update the box, until
        // deactivation disposes the binding.
        this.Bind(ViewModel,
          viewModel => viewModel.UseKiNoiseFiltering,
          view => view.CheckBoxUseKinNoiseFiltering.IsChecked)
          .DisposeWith(disposable);
      });
    }
  }
}
