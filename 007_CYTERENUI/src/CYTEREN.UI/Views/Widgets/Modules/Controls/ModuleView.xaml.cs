/*
 * Presents one module as a checkbox and label tied to the module proxy on its view model. It
 * follows the same pattern as the group control: clicking runs the toggle command instead of
 * setting state directly, and the proxy's IsActive, Visible and Name flow one way into the
 * checkbox, the control's visibility and the label.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Modules;

namespace CYTEREN.UI.Views.Widgets.Modules.Controls
{
    public partial class ModuleView
    {
        public ModuleView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Each click is marked handled so ancestors do not also react to it, then reduced
                // to Unit and passed to CommandToggleModule. InvokeCommand ignores the click if
                // the command cannot execute.
                this.CheckBoxModule.Events().Click.Select(e =>
                    {
                        e.Handled = true;

                        return Unit.Default;
                    }).InvokeCommand(this.ViewModel, x => x.CommandToggleModule)
                    .DisposeWith(disposable);

                // The checked state follows IsActive on the proxy, so the box shows the outcome of
                // the toggle command.
                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.ModuleProxy.IsActive,
                        view => view.CheckBoxModule.IsChecked)
                    .DisposeWith(disposable);

                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.ModuleProxy.Visible,
                        view => view.Visibility,
                        vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                    .DisposeWith(disposable);

                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.ModuleProxy.Name,
                        view => view.TextBlockModule.Text)
                    .DisposeWith(disposable);

                // Keeps DataContext equal to ViewModel so bindings in the markup see the same
                // object.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
