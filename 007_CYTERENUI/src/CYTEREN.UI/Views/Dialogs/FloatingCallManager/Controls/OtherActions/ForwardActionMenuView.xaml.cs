/*
 * Connects the forward-call menu to its view model while the control is active, and disposes every
 * subscription when it deactivates. Typing in the search box updates the view model's SearchTerm,
 * and that term decides which of two lists is shown. Pressing Enter runs the forward command.
 */
#region using directives

using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ReactiveUI;

using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;

#endregion

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.OtherActions
{
  public partial class ForwardActionMenuView : ReactiveUserControl<ForwardActionMenuViewModel>
  {
    #region Constructors

    public ForwardActionMenuView()
    {
      this.InitializeComponent();

      this.WhenActivated(disposable =>
      {
        // Key-ups other than Enter are dropped. Each Enter is turned into a Unit so InvokeCommand
        // can run ForwardCallCommand.
        TextBoxSearch.Events()
                     .KeyUp
                     .Where(x => x.Key == Key.Enter)
                     .Select(_ => System.Reactive.Unit.Default)
                     .InvokeCommand(this, x => x.ViewModel.ForwardCallCommand)
                     .DisposeWith(disposable);

        this.OneWayBind(ViewModel, viewModel => viewModel.Favorites, view => view.ItemsControlFavorites.ItemsSource)
            .DisposeWith(disposable);

        // This converter and the one below are opposites, so only one list is visible at a time. A
        // null or empty term shows favorites, and a term like "ab" shows search results.
        this.OneWayBind(ViewModel, viewModel => viewModel.SearchTerm, view => view.ItemsControlFavorites.Visibility, searchTerm => string.IsNullOrEmpty(searchTerm) ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposable);

        this.OneWayBind(ViewModel, viewModel => viewModel.SearchResults, view => view.ItemsControlSearchResults.ItemsSource)
            .DisposeWith(disposable);

        this.OneWayBind(ViewModel, viewModel => viewModel.SearchTerm, view => view.ItemsControlSearchResults.Visibility, searchTerm => string.IsNullOrEmpty(searchTerm) ? Visibility.Collapsed : Visibility.Visible)
            .DisposeWith(disposable);

        // The two-way binding feeds typed text into SearchTerm, which drives both visibility
        // switches above.
        this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.TextBoxSearch.Text)
            .DisposeWith(disposable);
      });
    }

    #endregion
  }
}
