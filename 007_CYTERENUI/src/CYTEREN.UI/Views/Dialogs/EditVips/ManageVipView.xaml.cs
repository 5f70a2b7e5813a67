/*
 * Code-behind for a dialog view that binds an add button to the view model's add command and
 * displays its name.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.EditVips;

namespace CYTEREN.UI.Views.Dialogs.EditVips;

public partial class ManageVipView
{
    public ManageVipView()
    {
        InitializeComponent();

        // Both bindings are disposed on deactivation, so activating the view again rebinds them
        // without stacking duplicates.
        this.WhenActivated(disposable =>
        {
            this.BindCommand(ViewModel, viewModel => viewModel.CommandAddVip, view => view.ButtonAddVip)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.Name, view => view.TextBlockName.Text)
                .DisposeWith(disposable);
        });
    }
}
