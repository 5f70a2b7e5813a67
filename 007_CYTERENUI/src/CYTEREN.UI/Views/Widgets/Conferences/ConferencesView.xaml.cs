/*
 * Shows a list of conferences with a details panel and triggers the ViewModel's
 * CommandLoadConferences. Loading starts when the ViewModel is set, when a conference is added,
 * deleted or started, and when the list is scrolled close to its end. The named controls are bound
 * to the ViewModel's collection, selection, type choice and details state. Every subscription is
 * created on activation and disposed on deactivation.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Widgets.Conferences;
using CYTEREN.Utils.Extensions;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Widgets.Conferences;

/// <summary>
///     Interaction logic for ConferencesView.xaml
/// </summary>
public partial class ConferencesView
{
    public ConferencesView()
    {
        InitializeComponent();

        // The scroll pipeline passes on only the change to "at bottom" (threshold 150) because of
        // DistinctUntilChanged. It drops the first such change and waits for 250 ms without
        // further triggers before invoking the load command.
        this.WhenActivated(disposable =>
        {
            // subscribe to list scroll event to detect when the end of the list is reached
            ListBoxEntries.GetVisualDescendent<ScrollViewer>()
                          .Events()
                          .ScrollChanged
                          .Select((e) => e.IsThumbAtBottom(ListBoxEntries, 150))
                          .DistinctUntilChanged()
                          .Where((isThumbAtBottom) => isThumbAtBottom)
                          .Skip(1) // Saves us a scroll to bottom loading of items when the first query is not finished yet
                          .Throttle(TimeSpan.FromMilliseconds(250), RxApp.TaskpoolScheduler)
                          .Select((_) => System.Reactive.Unit.Default)
                          .InvokeCommand(this, (x) => x.ViewModel!.CommandLoadConferences)
                          .DisposeWith(disposable);

            this.BindCommand(ViewModel, (viewModel) => viewModel.AddConferenceCommand, (view) => view.ButtonAddWorkspace)
                .DisposeWith(disposable);

            // The reload pipeline below watches this same collection through MergeMany. Entries
            // added later are subscribed to, and removed ones are unsubscribed. Switch drops the
            // sources of a replaced ViewModel.
            this.OneWayBind(ViewModel, viewModel => viewModel.ConferenceViewModels, (view) => view.ListBoxEntries.ItemsSource)
                .DisposeWith(disposable);

            // load the conferences when the widget opens and after a conference was created, deleted or started
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Select(viewModel => viewModel.AddConferenceCommand
                    .Merge(viewModel.DetailsViewModel.CommandDeleteConference)
                    .Merge(viewModel.ConferenceViewModels.ToObservableChangeSet()
                        .MergeMany(conference => conference.CommandStartConference.Merge(conference.CommandDeleteConference)))
                    .StartWith(Unit.Default))
                .Switch()
                .InvokeCommand(this, (x) => x.ViewModel!.CommandLoadConferences)
                .DisposeWith(disposable);

            // With the boolean converter, the border is shown when IsDetailsVisible is true and
            // collapsed otherwise.
            this
                .OneWayBind(ViewModel, viewModel => viewModel.IsDetailsVisible, (view) => view.BorderDetails.Visibility, conversionHint: null, vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            this
                .OneWayBind(ViewModel, viewModel => viewModel.DetailsViewModel, (view) => view.ControlControlDetails.ViewModel)
                .DisposeWith(disposable);

            // BooleanToVisibilityHint.Inverse flips the mapping, so the details control is visible
            // only while IsDetailsCollapsed is false.
            this
                .OneWayBind(ViewModel, viewModel => viewModel.ContentInfo.IsDetailsCollapsed, (view) => view.ControlControlDetails.Visibility, conversionHint: BooleanToVisibilityHint.Inverse, vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            this
                .Bind(ViewModel, viewModel => viewModel.SelectedConferenceType, (view) => view.ListBoxRedirectSettingType.SelectedItem)
                .DisposeWith(disposable);

            // This is two-way, so a click in the list and a selection set by the ViewModel each
            // update the other.
            this
                .Bind(ViewModel, viewModel => viewModel.SelectedEntryViewModel, (view) => view.ListBoxEntries.SelectedItem)
                .DisposeWith(disposable);

            // Checking the toggle button sets IsDetailsCollapsed, which hides the details control
            // through the inverse binding above.
            this
                .Bind(ViewModel, viewModel => viewModel.ContentInfo.IsDetailsCollapsed, (view) => view.ButtonToggleDetails.IsChecked)
                .DisposeWith(disposable);

            // Setting DataContext lets bindings declared in XAML resolve against the same
            // ViewModel.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
