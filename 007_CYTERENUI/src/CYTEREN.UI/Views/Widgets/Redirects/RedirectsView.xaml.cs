/*
 * When activated, the redirects widget wires its settings button to the view model's dialog
 * command and passes the filter view model to the nested filter control. It also mirrors its
 * ViewModel into DataContext, and all of these bindings end on deactivation.
 */
using System.Reactive.Disposables;

using ReactiveUI;

using CYTEREN.UI.ViewModels.Widgets.Redirects;

namespace CYTEREN.UI.Views.Widgets.Redirects;

public partial class RedirectsView : ReactiveUserControl<RedirectsViewModel>
{
    public RedirectsView()
    {
        InitializeComponent();

        this.WhenActivated(disposable => {
                // BindCommand runs the command when the button is clicked and enables or disables
                // the button from the command's ability to execute.
                this.BindCommand(ViewModel,
                    viewModel => viewModel.CommandOpenRedirectSettingsDialog,
                    view => view.ButtonChangeRedirectSettings)
                    .DisposeWith(disposable);

                // The child control receives the same FilterViewModel instance and gets a new one
                // if the property is replaced.
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.FilterViewModel,
                    view => view.ContentControlFilter.ViewModel)
                    .DisposeWith(disposable);

                // Copying ViewModel into DataContext lets ordinary WPF binding expressions in the
                // markup resolve against the same object. It updates whenever ViewModel changes,
                // including when it becomes null.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            }
        );
    }
}
