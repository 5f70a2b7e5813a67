/*
 * Connects the quick audio panel's controls to its view model for as long as the view is active.
 * Two buttons run view-model commands, and the speaker and microphone lists and meter level flow
 * one way into the controls. The device selections and the prefer-default checkbox sync in both
 * directions. Every binding is disposed together when the view deactivates.
 */
using System.Windows;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels;
using CYTEREN.UI.Models.Audio;
using CYTEREN.UI.Controls;

namespace CYTEREN.UI.Views
{
    public partial class QuickAudioView
    {
        public QuickAudioView()
        {
            // Creates the named controls from the XAML that the activation bindings below refer
            // to.
            InitializeComponent();
            // Bindings made here are tied to the disposable passed in, so they are undone on
            // deactivation and rebuilt on the next activation.
            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenSettingsDialog, view => view.ButtonOpenSettingsDialog)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.CommandTestSound, view => view.ButtonTestSound)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.SpeakerDevices, view => view.ComboBoxSpeaker.ItemsSource)
                    .DisposeWith(disposable);

                // The flag is negated, so checking prefer-default (true) disables the speaker list
                // (IsEnabled false).
                this.OneWayBind(ViewModel, viewModel => viewModel.PreferDefaultCommunicationDevice, view => view.ComboBoxSpeaker.IsEnabled,
                        preferDefaultComDevice => !preferDefaultComDevice)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.MicrophoneDevices, view => view.ComboBoxMicrophone.ItemsSource)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsMicrophoneEnabled, view => view.BorderMicrophone.IsEnabled)
                    .DisposeWith(disposable);

                // A false value is converted to a Visibility that hides the meter panel.
                this.OneWayBind(ViewModel, viewModel => viewModel.IsMicrophoneEnabled, view => view.StackPanelMicrophoneMetering.Visibility)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.PreferDefaultCommunicationDevice, view => view.ComboBoxMicrophone.IsEnabled,
                        preferDefaultComDevice => !preferDefaultComDevice)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.MicrophoneMeterLevel, view => view.ProgressBarMeterLevel.Value)
                    .DisposeWith(disposable);

                // These bindings are two-way: picking an item in the view updates the view model,
                // and the reverse.
                this.Bind(ViewModel, vm => vm.SelectedSpeakerDevice, view => view.ComboBoxSpeaker.SelectedItem).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.SelectedMicrophoneDevice, view => view.ComboBoxMicrophone.SelectedItem).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.PreferDefaultCommunicationDevice, view => view.CheckBoxPreferDefaultCommunicationDevice.IsChecked).DisposeWith(disposable);

                // Keeps DataContext equal to the current ViewModel, so plain XAML bindings resolve
                // against the same object.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
