/*
 * Shows one favorites category for editing: the name text box stays in sync with the view model's
 * Name in both directions, and the list shows its FavoriteViewModels. A double-click selects the
 * whole name, and Enter is kept out of the text box. Every binding and event subscription is made
 * while the view is activated and is disposed when it deactivates.
 */
using System.Reactive.Disposables;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;
using System;
using System.Reactive.Linq;

namespace CYTEREN.UI.Views.Widgets.Favorites.Editor;

/// <summary>
/// Interaction logic for the favorite editor category view
/// </summary>
public partial class FavoriteEditorCategoryView : ReactiveUserControl<FavoriteEditorCategoryViewModel>
{
    /// <summary>
    /// Creates a new <see cref="FavoriteEditorCategoryView"/> instance
    /// </summary>
    public FavoriteEditorCategoryView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Bind favorite view models
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.FavoriteViewModels,
                    view => view.ItemsControlFavorites.ItemsSource)
                .DisposeWith(disposable);
            
            // Two-way binding, so typing writes back to Name, and changes to Name update the text.
            this.Bind(ViewModel, viewModel => viewModel.Name, view => view.TextBoxName.Text)
                .DisposeWith(disposable);
            
            // select entire text on double click to make editing nicer
            Observable
                .FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                    h => TextBoxName.PreviewMouseDoubleClick += h,
                    h => TextBoxName.PreviewMouseDoubleClick -= h)
                .Subscribe(e =>
                {
                    TextBoxName.SelectAll();
                    // Marking it handled stops later handlers from changing the selection just
                    // made.
                    e.EventArgs.Handled = true;
                })
                .DisposeWith(disposable);

            // swallow the enter key inside the text box
            Observable
                .FromEventPattern<KeyEventHandler, KeyEventArgs>(
                    h => TextBoxName.PreviewKeyDown += h,
                    h => TextBoxName.PreviewKeyDown -= h)
                .Where(e => e.EventArgs.Key == Key.Enter)
                .Subscribe(e =>
                {
                    // Handling Enter in the preview phase keeps it from reaching the text box; all
                    // other keys pass through.
                    e.EventArgs.Handled = true;
                })
                .DisposeWith(disposable);
            
            // DataContext follows every later ViewModel change, so XAML bindings use the same view
            // model.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, y => y.DataContext).DisposeWith(disposable);
        });
    }

}
