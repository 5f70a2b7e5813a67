/*
 * Wires a WPF conference action menu to its view model whenever the control is activated. Pressing
 * Enter in the search box runs the consultation call command. The start, join and leave buttons
 * run their matching commands. The favorites list and the search results list take turns being
 * visible, depending on the search term. Every subscription is tied to the activation scope, and
 * the control's DataContext tracks ViewModel.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.OtherActions;

/// <summary>
///     Interaction logic for ConferenceActionMenuView.xaml
/// </summary>
public partial class ConferenceActionMenuView : ReactiveUserControl<ConferenceActionMenuViewModel>
{
    public ConferenceActionMenuView()
    {
        // Must run before activation, because the bindings below refer to named elements that this
        // call creates.
        InitializeComponent();

        // Runs on each activation, and the disposables end on deactivation, so a reactivated
        // control does not stack duplicate handlers. Enter key-ups are turned into Unit and passed
        // to InvokeCommand, which only executes when the command can run.
        this.WhenActivated(disposable =>
        {
            // ReSharper disable once RedundantSuppressNullableWarningExpression
            // since it might not compile on build server, if the nullable warning gets fixed
            TextBoxSearch.Events().KeyUp
                .Where(x => x.Key == System.Windows.Input.Key.Enter)
                .Select(_ => System.Reactive.Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.ConsultationCallCommand)
                .DisposeWith(disposable);

            // commands
            this.BindCommand(ViewModel, viewModel => viewModel.StartConferenceCommand, view => view.ButtonStartConference)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.JoinConferenceCommand, view => view.ButtonJoinConference)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.LeaveConferenceCommand, view => view.ButtonLeaveConference)
                .DisposeWith(disposable);

            // collections
            this.OneWayBind(ViewModel, viewModel => viewModel.Favorites, view => view.ItemsControlFavorites.ItemsSource)
                .DisposeWith(disposable);
            // Favorites show only for a null or empty term. Typing "a" collapses them, and the
            // opposite converter below shows the results, so exactly one list is visible.
            this.OneWayBind(ViewModel, viewModel => viewModel.SearchTerm, view => view.ItemsControlFavorites.Visibility,
                    searchTerm => string.IsNullOrEmpty(searchTerm) ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.SearchResults, view => view.ItemsControlSearchResults.ItemsSource)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.SearchTerm, view => view.ItemsControlSearchResults.Visibility,
                    searchTerm => string.IsNullOrEmpty(searchTerm) ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposable);

            // properties
            this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.TextBoxSearch.Text)
                .DisposeWith(disposable);

            // view model
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
