/*
 * Wires a ReactiveUI WPF dialog for editing a VIP list to its ManageVipsViewModel. On activation,
 * five buttons are bound to view model commands, the two counts and two item lists are shown one
 * way, and the search text and selected VIP are kept in sync both ways. The view model is also
 * copied into DataContext so plain XAML bindings can resolve.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.EditVips;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Views.Dialogs.EditVips;

/// <summary>
/// Interaction logic for ManageVipsView.xaml
/// </summary>
public partial class ManageVipsView : ReactiveUserControl<ManageVipsViewModel>
{
    public ManageVipsView()
    {
        InitializeComponent();

        // Bindings are made each time the view activates and are disposed together on deactivation
        // through the shared disposable, so none outlive the view.
        this.WhenActivated(disposable =>
        {
            // directly bind command to button
            this.BindCommand(ViewModel, viewModel => viewModel.CommandMoveDownSelectedVip, view => view.ButtonMoveDownSelectedVip).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandMoveUpSelectedVip, view => view.ButtonMoveUpSelectedVip).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandRemoveSelectedVip, view => view.ButtonRemoveVip).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.SubmitCommand, view => view.ButtonSubmit).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel).DisposeWith(disposable);

            // The converter inverts the flag: true disables the search box and false enables it.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsLimitReached, view => view.TextBoxSearchTerm.IsEnabled, isLimitReached => !isLimitReached).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.VipSelectionCount, view => view.TextBlockVipSelectionCount.Text).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.VipMaxSelectionCount, view => view.TextBlockVipMaxSelectionCount.Text).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.Users, view => view.ListBoxUsers.ItemsSource).DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.SelectedVips, view => view.ListBoxSelectedVips.ItemsSource).DisposeWith(disposable);

            // These two bindings are two-way, so a change on either side updates the other.
            this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.TextBoxSearchTerm.Text).DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.SelectedVip, view => view.ListBoxSelectedVips.SelectedItem).DisposeWith(disposable);

            // to allow xaml rendering
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
