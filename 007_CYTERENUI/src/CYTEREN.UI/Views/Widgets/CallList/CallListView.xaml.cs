/*
 * Wires the call list control to its view model once the view is activated. It binds the filter,
 * entry list, selection and details panel, and runs the view model's load command when the user
 * scrolls the entry list to the bottom.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

using CYTEREN.Utils.Extensions;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Widgets.CallList;

using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.CallList
{
    public partial class CallListView : ReactiveUserControl<CallListViewModel>
    {
        #region Constructors

        public CallListView()
        {
            this.InitializeComponent();
            // Each subscription is attached to the activation disposable, so all of them are
            // removed when the view is deactivated and set up again on the next activation.
            this.WhenActivated(disposable =>
            {
                // The scroll events become a bottom-or-not flag. Only changes to that flag pass,
                // and then only the switch to the bottom, so each arrival at the bottom triggers
                // the load command once rather than on every scroll event. The throttle waits
                // until 250 ms pass with no further arrival.
                this.ListBoxEntries
                    .GetVisualDescendent<System.Windows.Controls.ScrollViewer>()
                    .Events()
                    .ScrollChanged
                    .Select(e => e.IsThumbAtBottom(this.ListBoxEntries, 150))
                    .DistinctUntilChanged()
                    .Where(isThumbAtBottom => isThumbAtBottom)
                    // Ignore the first notification after binding is established...
                    .Skip(1)
                    // Wait till user stopped scrolling...
                    .Throttle(TimeSpan.FromMilliseconds(250), RxApp.TaskpoolScheduler)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this, x => x.ViewModel.CommandLoadEntries)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.FilterViewModel, view => view.ContentControlFilter.ViewModel)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsDetailsVisible, view => view.BorderDetails.Visibility, conversionHint: null, vmToViewConverterOverride: new ReactiveUI.BooleanToVisibilityTypeConverter())
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.DetailsViewModel, view => view.ControlControlDetails.ViewModel)
                    .DisposeWith(disposable);

                // The inverse hint hides the details content while IsDetailsCollapsed is true.
                this.OneWayBind(ViewModel, viewModel => viewModel.ContentInfo.IsDetailsCollapsed, view => view.ControlControlDetails.Visibility, conversionHint: ReactiveUI.BooleanToVisibilityHint.Inverse, vmToViewConverterOverride: new ReactiveUI.BooleanToVisibilityTypeConverter())
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.EntryViewModels, view => view.ListBoxEntries.ItemsSource)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, viewModel => viewModel.SelectedEntryViewModel, view => view.ListBoxEntries.SelectedItem)
                    .DisposeWith(disposable);

                // This is a two-way binding, so checking the toggle button sets IsDetailsCollapsed
                // and collapses the details content bound above.
                this.Bind(ViewModel, viewModel => viewModel.ContentInfo.IsDetailsCollapsed, view => view.ButtonToggleDetails.IsChecked)
                    .DisposeWith(disposable);

                // Setting DataContext to the current view model makes it available to any XAML
                // bindings as well.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }

        #endregion
    }
}
