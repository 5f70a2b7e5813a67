/*
 * Wires the call notification control to its view model while the view is active: two buttons run
 * the place-call and remove-notification commands, and the timestamp is shown as text. Every
 * binding is tied to the activation's disposable, so it is released on deactivation and rebuilt on
 * the next activation.
 */
using System.Reactive.Disposables;
using System.Windows;
using CYTEREN.UI.ViewModels.FocusArea.Controls;
using ReactiveUI;

namespace CYTEREN.UI.Views.FocusArea.Controls
{
    /// <summary>
    /// Interaction logic for CallNotificationView.xaml
    /// </summary>
    public partial class CallNotificationView
    {
        public CallNotificationView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.BindCommand(this.ViewModel,
                        viewModel => viewModel.CommandPlaceCall,
                        view => view.ButtonPlaceCall)
                    .DisposeWith(disposable);

                this.BindCommand(this.ViewModel,
                        viewModel => viewModel.CommandRemoveNotification,
                        view => view.ButtonRemoveNotification)
                    .DisposeWith(disposable);

                // ToShortTimeString drops the date and uses the current culture's short time
                // pattern, so 14:05 may show as "2:05 PM" or "14:05".
                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.Timestamp,
                        view => view.TextBlockTime.Text,
                        timestamp => timestamp.ToShortTimeString())
                    .DisposeWith(disposable);
            });
        }
    }
}
