/*
 * Connects the telephony audio settings view model to its WPF controls while the control is
 * active. Every binding is created inside WhenActivated and added to that activation's disposable,
 * so all are removed on deactivation and rebuilt on the next activation. Device lists, metering
 * and enabled states flow one way from view model to view. Selected devices and the prefer-default
 * checkbox flow both ways, so ticking the checkbox changes the view model, which in turn disables
 * both device combo boxes.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Audio;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls;
using ReactiveUI;

namespace CYTEREN.UI.Views.Dialogs.Settings.Telephony.Controls
{
    /// <summary>
    /// Interaction logic for SettingsTelephonyAudioView.xaml
    /// </summary>
    public partial class SettingsTelephonyAudioView : ReactiveUserControl<SettingsTelephonyAudioViewModel>
    {
        public SettingsTelephonyAudioView()
        {
            // Creates the named controls from the XAML, which the bindings below read when
            // activation runs.
            InitializeComponent();
            
            // The disposable passed in belongs to one activation, so bindings tied to it stop
            // tracking the view model once the view deactivates.
            this.WhenActivated(disposable =>
            {
                // Bind command
                this.BindCommand(ViewModel, 
                    viewModel => viewModel.CommandTestSound, 
                    view => view.ButtonTestSound)
                    .DisposeWith(disposable);
                
                // Bind lists
                this.OneWayBind(ViewModel, 
                    viewModel => viewModel.SpeakerDevices, 
                    view => view.ComboBoxSpeakerDevices.ItemsSource)
                    .DisposeWith(disposable);
                
                // The value is inverted: when PreferDefaultCommunicationDevice is true, the
                // speaker list is disabled, and false enables it.
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.PreferDefaultCommunicationDevice,
                    view => view.ComboBoxSpeakerDevices.IsEnabled,
                    preferDefaultComDevice => !preferDefaultComDevice)
                    .DisposeWith(disposable);
                
                // Bind lists
                this.OneWayBind(ViewModel, 
                    viewModel => viewModel.MicrophoneDevices, 
                    view => view.ComboBoxMicrophoneDevices.ItemsSource)
                    .DisposeWith(disposable);
                
                // Disabling the border also disables every control inside it, following the usual
                // WPF rule for IsEnabled.
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.IsMicrophoneEnabled,
                    view => view.BorderMicrophone.IsEnabled)
                    .DisposeWith(disposable);
                
                // Binds a bool to Visibility, relying on ReactiveUI's built-in
                // boolean-to-visibility conversion to hide the meter when the microphone is off.
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.IsMicrophoneEnabled,
                    view => view.StackPanelMicrophoneMetering.Visibility)
                    .DisposeWith(disposable);
                
                // Uses the same inversion as the speaker list, so one checkbox locks both device
                // selections.
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.PreferDefaultCommunicationDevice,
                    view => view.ComboBoxMicrophoneDevices.IsEnabled,
                    preferDefaultComDevice => !preferDefaultComDevice)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel,
                        viewModel => viewModel.MicrophoneMeterLevel,
                        view => view.ProgressBarMeterLevel.Value)
                    .DisposeWith(disposable);
                
                // Bind selected items
                this.Bind(ViewModel, 
                    viewModel => viewModel.SelectedSpeakerDevice, 
                    view => view.ComboBoxSpeakerDevices.SelectedItem)
                    .DisposeWith(disposable);
                
                // Bind selected items
                this.Bind(ViewModel, 
                        viewModel => viewModel.SelectedMicrophoneDevice, 
                        view => view.ComboBoxMicrophoneDevices.SelectedItem)
                    .DisposeWith(disposable);
                
                // IsChecked is a nullable bool, so this two-way binding converts between it and
                // the view model's bool property.
                this.Bind(ViewModel,
                        viewModel => viewModel.PreferDefaultCommunicationDevice,
                        view => view.CheckBoxPreferDefaultCommunicationDevice.IsChecked)
                    .DisposeWith(disposable);
            });
        }
    }
}
