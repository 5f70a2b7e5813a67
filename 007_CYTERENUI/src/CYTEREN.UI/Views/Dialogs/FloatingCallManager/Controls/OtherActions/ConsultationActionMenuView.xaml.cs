/*
 * Wires a consultation action menu control to its view model once the view is activated, and ties
 * every binding to that activation so it is released on deactivation. Pressing Enter in the search
 * box runs the consultation call command, and the hold button runs the hold command. The search
 * box text is two-way bound to the search term, which also switches the visible list between
 * favorites and search results.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;
using CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.OtherActions;
using ReactiveUI;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.OtherActions
{
    /// <summary>
    /// Defines the <see cref="ConsultationActionMenuView" />.
    /// </summary>
    public partial class ConsultationActionMenuView : ReactiveUserControl<ConsultationActionMenuViewModel>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsultationActionMenuView"/> class.
        /// </summary>
        public ConsultationActionMenuView()
        {
            // Creates the named elements such as TextBoxSearch and the two item lists, which the
            // activation bindings below refer to.
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Binding ViewModel properties to UI elements
                TextBoxSearch.Events()
                    .KeyUp
                    .Where(x => x.Key == System.Windows.Input.Key.Enter)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this, x => x.ViewModel!.ConsultationCallCommand)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.HoldCallCommand, view => view.ButtonHoldCall)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.Favorites, view => view.ItemsControlFavorites.ItemsSource)
                    .DisposeWith(disposable);

                // With an empty or null term, favorites stay visible; typing "ab" collapses them.
                this.OneWayBind(ViewModel, viewModel => viewModel.SearchTerm, view => view.ItemsControlFavorites.Visibility, searchTerm => string.IsNullOrEmpty(searchTerm) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel, viewModel => viewModel.SearchResults, view => view.ItemsControlSearchResults.ItemsSource)
                    .DisposeWith(disposable);
                
                // This converter is the exact inverse of the favorites one, so only one of the two
                // lists is visible at a time.
                this.OneWayBind(ViewModel, viewModel => viewModel.SearchTerm, view => view.ItemsControlSearchResults.Visibility, searchTerm => string.IsNullOrEmpty(searchTerm) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible)
                    .DisposeWith(disposable);

                // Each keystroke updates SearchTerm, which drives both visibility converters
                // above.
                this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.TextBoxSearch.Text)
                    .DisposeWith(disposable);
            });
        }

        #endregion
    }
}
