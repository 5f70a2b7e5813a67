/*
 * Presents the fax queue widget: after activation it links the send-fax button to the view model's
 * dialog command and feeds the queued faxes one-way into the items control, and it mirrors the
 * view model into DataContext so markup bindings resolve against it.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;

using ReactiveUI;

using CYTEREN.UI.ViewModels.Widgets.FaxQueue;




namespace CYTEREN.UI.Views.Widgets.FaxQueue
{

#pragma warning disable CA1515 // Consider making public types internal

    public partial class FaxQueueView : ReactiveUserControl<FaxQueueViewModel>

#pragma warning restore CA1515 // Consider making public types internal

    {
        public FaxQueueView()
        {
            InitializeComponent();

            // Bindings are tied to the activation scope and released on deactivation, so reloading
            // the view does not stack duplicate subscriptions.
            this.WhenActivated(disposable =>
            {
                // Bind buttons
                this.BindCommand(ViewModel,
                                 viewModel => viewModel.CommandOpenSendFaxDialog,
                                 view => view.ButtonOpenSendFaxDialog)
                    .DisposeWith(disposable);

                // Queued faxes
                this.OneWayBind(ViewModel,
                                viewModel => viewModel.QueuedFaxes,
                                view => view.ItemsControlQueuedFaxes.ItemsSource)
                    .DisposeWith(disposable);

                // Bind the view model directly as datacontext
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
