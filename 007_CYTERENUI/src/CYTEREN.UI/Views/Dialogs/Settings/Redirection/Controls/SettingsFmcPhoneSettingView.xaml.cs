/*
 * Connects a user control for one FMC phone entry to its view model with ReactiveUI bindings made
 * each time the view is activated. Buttons run the delete and create-schedule commands, the
 * schedule list is shown one way, and the enabled flag, number, delay and DTMF confirmation are
 * two-way bound.
 */
namespace CYTEREN.UI.Views.Dialogs.Settings.Redirection.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using ReactiveUI;
    using CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls;
    
    
    /// <summary>
    /// SettingsFmcPhoneSetting
    /// </summary>
    public partial class SettingsFmcPhoneSettingView : ReactiveUserControl<SettingsFmcPhoneSettingViewModel> {
        
        public SettingsFmcPhoneSettingView() {
            this.InitializeComponent();
            // Each binding is tied to the activation scope, so it is released on deactivation and
            // created again on the next activation.
            this.WhenActivated(disposable => {
                this.BindCommand(ViewModel, viewModel => viewModel.CommandDeleteFmcPhone, view => view.ButtonDeleteFmcPhone).DisposeWith(disposable);
                this.BindCommand(ViewModel, viewModel => viewModel.CommandCreateFmcPhoneSchedule, view => view.ButtonCreateFmcPhoneSchedule).DisposeWith(disposable);
                // Number also goes two-way to TextBoxNumber below, so edits there show up in this
                // text block too.
                this.OneWayBind(ViewModel, viewModel => viewModel.Number, view => view.TextBlockNumber.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.Schedules, view => view.DataGridSchedules.ItemsSource).DisposeWith(disposable);
    
                this.Bind(ViewModel,
                    viewModel => viewModel.IsEnabled,
                    view => view.CheckBoxEnabled.IsChecked).DisposeWith(disposable);
                this.Bind(ViewModel,
                    viewModel => viewModel.Number,
                    view => view.TextBoxNumber.Text).DisposeWith(disposable);
                // The combo box holds delays as strings: 30 is shown as "30" and "30" is read back
                // as 30, while text that doesn't parse, or no selection, gives 0.
                this.Bind(ViewModel,
                    viewModel => viewModel.Delay,
                    view => view.ComboBoxDelay.SelectedItem,
                    timeout => timeout.ToString(),
                    timeoutObj => int.TryParse((string) timeoutObj, out var timeout) ? timeout : 0).DisposeWith(
                    disposable);
                this.Bind(ViewModel,
                    viewModel => viewModel.ConfirmByDtmf,
                    view => view.CheckBoxConfirmByDtmf.IsChecked).DisposeWith(disposable);
            });
        }
    }
}
