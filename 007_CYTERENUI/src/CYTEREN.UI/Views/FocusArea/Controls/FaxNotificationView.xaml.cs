/*
 * Binds the fax notification's show and remove buttons to view-model commands and displays its
 * timestamp as a short time, all only while the view is active.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.FocusArea.Controls;

namespace CYTEREN.UI.Views.FocusArea.Controls
{
/// <summary>
/// Interaction logic for FaxNotificationView.xaml
/// </summary>
public partial class FaxNotificationView
{
    public FaxNotificationView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.BindCommand(ViewModel, viewModel => viewModel.CommandShowFax, view => view.ButtonShowFax)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandRemoveNotification, view => view.ButtonRemoveNotification)
                .DisposeWith(disposable);

            // ToShortTimeString follows the current culture, so 14:05 shows as "14:05" or "2:05
            // PM"; the binding is one-way, so the text never writes back.
            this.OneWayBind(ViewModel, viewModel => viewModel.Timestamp, view => view.TextBlockTime.Text,
                    timestamp => timestamp.ToShortTimeString())
                .DisposeWith(disposable);
        });
    }
}
}
