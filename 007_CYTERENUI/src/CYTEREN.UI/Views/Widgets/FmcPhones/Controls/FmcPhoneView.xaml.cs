/*
 * Displays one FMC phone entry as a checkbox with its number beside it. Clicks on the checkbox go
 * to the view model's toggle command, while the check state and number text flow one-way from the
 * view model; all bindings live only while the control is activated.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using CYTEREN.UI.ViewModels.Widgets.FmcPhones.Controls;

using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.FmcPhones.Controls
{

#pragma warning disable CA1515 // Consider making public types internal

    public partial class FmcPhoneView : ReactiveUserControl<FmcPhoneViewModel>

#pragma warning restore CA1515 // Consider making public types internal

    {
        public FmcPhoneView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Marking the routed Click as handled keeps it from reaching handlers further up
                // the tree, so the click's only effect here is invoking the toggle command.
                CheckBoxFmc.Events()
                           .Click
                           .Select(e => { e.Handled = true; return Unit.Default; }) // ensure that the event is handled
                           .InvokeCommand(ViewModel, x => x.CommandToggleFmcPhone)
                           .DisposeWith(disposable);

                // The shown check state follows IsActive from the view model rather than being
                // kept from the click.
                this.OneWayBind(ViewModel,
                                viewModel => viewModel.IsActive,
                                view => view.CheckBoxFmc.IsChecked)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                                viewModel => viewModel.Number,
                                view => view.TextBlockFmc.Text)
                    .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
