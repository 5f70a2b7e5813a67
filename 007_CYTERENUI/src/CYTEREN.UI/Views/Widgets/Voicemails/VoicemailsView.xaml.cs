/*
 * Binds the voicemail list view to its view model while the control is active and asks for more
 * entries when the list is scrolled near its bottom. Inside WhenActivated, a scroll stream feeds
 * the load command, one-way bindings push filter, entries and details state into child controls,
 * and two-way bindings sync selection and the details toggle. Every subscription is disposed on
 * deactivation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Widgets.Voicemails;
using CYTEREN.UI.ViewModels.Widgets.Voicemails.Controls;
using CYTEREN.Utils.Extensions;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Widgets.Voicemails;

public partial class VoicemailsView : ReactiveUserControl<VoicemailsViewModel>
{
    public VoicemailsView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // Only transitions into the near-bottom state (150 as passed to IsThumbAtBottom) pass;
            // Skip(1) drops the first one, and Throttle waits for 250 ms without another before
            // invoking CommandLoadEntries.
            ListBoxEntries
                .GetVisualDescendent<ScrollViewer>()
                .Events()
                .ScrollChanged
                .Select(e => e.IsThumbAtBottom(ListBoxEntries, 150))
                .DistinctUntilChanged()
                .Where(isThumbAtBottom => isThumbAtBottom)
                .Skip(1)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.TaskpoolScheduler)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, view => view.ViewModel!.CommandLoadEntries)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.FilterViewModel, view => view.ContentControlFilter.ViewModel)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.EntryViewModels, view => view.ListBoxEntries.ItemsSource)
                .DisposeWith(disposable);

            // Two separate flags apply: IsDetailsVisible shows or hides the whole border, while
            // IsDetailsCollapsed below hides only the inner details control.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsDetailsVisible,
                    view => view.BorderDetails.Visibility, isDetailsVisible => isDetailsVisible ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.DetailsViewModel, view => view.ControlControlDetails.ViewModel)
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel, viewModel => viewModel.ContentInfo.IsDetailsCollapsed,
                    view => view.ControlControlDetails.Visibility, isDetailsCollapsed => isDetailsCollapsed ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SelectedEntryViewModel, view => view.ListBoxEntries.SelectedItem)
                .DisposeWith(disposable);

            // A checked toggle means collapsed, which hides ControlControlDetails through the
            // binding above.
            this.Bind(ViewModel, viewModel => viewModel.ContentInfo.IsDetailsCollapsed, view => view.ButtonToggleDetails.IsChecked)
                .DisposeWith(disposable);

            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
