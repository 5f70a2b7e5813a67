/*
 * Code-behind for the signal phone numbers control, which shows one entry per item of the view
 * model's SignalPhoneNumberViewModels collection in an items control.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls;

public partial class SettingsTelephonySignalPhoneNumbersView : ReactiveUserControl<SettingsTelephonySignalPhoneNumbersViewModel>
{
  /// <summary>
  ///   Initialisiert eine neue Instanz der <see cref="SettingsTelephonySignalPhoneNumbersView" /> Klasse.
  /// </summary>
  public SettingsTelephonySignalPhoneNumbersView()
  {
    InitializeComponent();
    
    this.WhenActivated(disposable =>
    {
      // The one-way binding is disposed on deactivation and rebuilt on the next activation.
      this.OneWayBind(ViewModel, viewModel => viewModel.SignalPhoneNumberViewModels, view => view.ItemsControlPhoneNumberInfos.ItemsSource)
          .DisposeWith(disposable);
    });
  }
}
