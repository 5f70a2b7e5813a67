/*
 * Code-behind for the ringtone settings control. While the control is active, it wires the add
 * button to its command and fills the speaker combo box and the ringtone list from the view model.
 * It also two-way binds the ringing switch and the selected speaker device.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls;

public partial class SettingsTelephonyRingtonesView : ReactiveUserControl<SettingsTelephonyRingtonesViewModel>
{
  /// <summary>
  ///   Initialisiert eine neue Instanz der <see cref="SettingsTelephonyRingtonesView" /> Klasse.
  /// </summary>
  public SettingsTelephonyRingtonesView()
  {
    InitializeComponent();

    //  Bindings setzen.
    this.WhenActivated(disposable =>
    {
      this.BindCommand(ViewModel, viewModel => viewModel.AddRingtoneCommand, view => view.ButtonAddRingtone)
          .DisposeWith(disposable);

      this.OneWayBind(ViewModel, viewModel => viewModel.SpeakerDevices, view => view.ComboBoxSpeakerDevices.ItemsSource)
          .DisposeWith(disposable);
      this.OneWayBind(ViewModel, viewModel => viewModel.Ringtones, view => view.ItemsControlRingtones.ItemsSource)
          .DisposeWith(disposable);

      this.Bind(ViewModel, viewModel => viewModel.UseRinging, view => view.CheckBoxUseRingtone.IsChecked)
          .DisposeWith(disposable);
      // This runs after the device list is bound to ItemsSource, so the selected device can be
      // matched against an item already in the combo box.
      this.Bind(ViewModel, viewModel => viewModel.SelectedSpeakerDevice, view => view.ComboBoxSpeakerDevices.SelectedItem)
          .DisposeWith(disposable);

      // Also sets the view model as DataContext, so plain XAML bindings in this control can reach
      // it. DataContext follows each later change of ViewModel.
      this.WhenAnyValue(x => x.ViewModel)
        .BindTo(this, x => x.DataContext)
        .DisposeWith(disposable);
    });
  }
}
