/*
 * Wires the busy light settings panel to its view model while the control is active. The sound
 * list and the volume ceiling flow one way, from view model to view. The enable checkbox, the
 * chosen sound and the volume stay in sync both ways.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls
{
    public partial class SettingsTelephonyBusylightView : ReactiveUserControl<SettingsTelephonyBusyLightViewModel>
    {
        public SettingsTelephonyBusylightView()
        {
            InitializeComponent();

            // The bindings are added to the activation disposable, so they are removed when the
            // control deactivates and created again on each activation.
            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.BusyLightRingingSounds,
                    view => view.ListBoxBusyLightSounds.ItemsSource)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                    viewModel => viewModel.BusyLightMaxVolume,
                    view => view.SliderBusyLightVolume.Maximum)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                    viewModel => viewModel.UseKuandoBusyLight,
                    view => view.CheckBoxUseKuandoBusyLight.IsChecked)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                    viewModel => viewModel.KuandoBusyLightRingingSound,
                    view => view.ListBoxBusyLightSounds.SelectedItem)
                    .DisposeWith(disposable);

                // Moving the slider writes the ringing volume back, and WPF keeps Value within the
                // Maximum that is bound from BusyLightMaxVolume above.
                this.Bind(ViewModel,
                    viewModel => viewModel.KuandoBusyLightRingingVolume,
                    view => view.SliderBusyLightVolume.Value)
                    .DisposeWith(disposable);
            });
        }
    }
}
