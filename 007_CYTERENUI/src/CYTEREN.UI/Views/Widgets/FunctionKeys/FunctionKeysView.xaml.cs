/*
 * While the control is active, binds the change button to the view model's editor-dialog command
 * and feeds its function-key collection into the items control. All bindings are disposed on
 * deactivation.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.FunctionKeys;

namespace CYTEREN.UI.Views.Widgets.FunctionKeys;

/// <summary>
///     Interaction logic for FunctionKeysView.xaml
/// </summary>
public partial class FunctionKeysView : ReactiveUserControl<FunctionKeysViewModel>
{
    public FunctionKeysView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            this
                .BindCommand(ViewModel, viewModel => viewModel.CommandOpenFunctionKeyEditorSettingsDialog, view => view.ButtonChangeFunctionKeys)
                .DisposeWith(disposable);

            this
                .OneWayBind(ViewModel, viewModel => viewModel.FunctionKeys, view => view.ItemsControlFunctionKeys.ItemsSource)
                .DisposeWith(disposable);
            
            // Mirrors each new ViewModel into DataContext so plain XAML bindings resolve against
            // it too.
            this
                .WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
