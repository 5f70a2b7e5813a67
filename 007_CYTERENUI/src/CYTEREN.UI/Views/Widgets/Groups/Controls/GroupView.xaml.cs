/*
 * Displays one group as a checkbox plus a name, bound one way to its view model while the view is
 * active. A click never writes the checkbox state back. It only runs the log-on toggle command,
 * and the box then shows whatever IsLoggedOn reports.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Groups.Controls;

namespace CYTEREN.UI.Views.Widgets.Groups.Controls
{
    public partial class GroupView
    {
        public GroupView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Marking the routed click handled keeps it from bubbling to ancestor elements.
                // Mapping it to Unit turns each click into a plain command trigger, and
                // InvokeCommand skips clicks while the command cannot execute.
                this.CheckBoxGroup.Events().Click.Select(e =>
                    {
                        e.Handled = true;

                        return Unit.Default;
                    }).InvokeCommand(this.ViewModel, x => x.CommandToggleGroupLogOn)
                    .DisposeWith(disposable);

                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.IsLoggedOn,
                        view => view.CheckBoxGroup.IsChecked)
                    .DisposeWith(disposable);

                // When Visible is false the converter hides the whole control.
                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.Visible,
                        view => view.Visibility,
                        vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                    .DisposeWith(disposable);

                // The path is a chain, so the text updates when either the proxy or its Name
                // changes.
                this.OneWayBind(this.ViewModel,
                        viewModel => viewModel.OneHubGroupMembershipProxy.Name,
                        view => view.TextBlockGroup.Text)
                    .DisposeWith(disposable);

                // Mirrors the view model into DataContext for bindings declared in the markup.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
