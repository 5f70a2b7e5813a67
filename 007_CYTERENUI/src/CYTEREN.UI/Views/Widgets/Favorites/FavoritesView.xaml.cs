/*
 * Binds a button to the view model's favorite-editor command, refreshes the "Favorites" collection
 * view whenever the view model asks for it, and makes the view model the DataContext for XAML
 * bindings. All three subscriptions are created on activation and disposed together on
 * deactivation.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Favorites;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace CYTEREN.UI.Views.Widgets.Favorites;

/// <summary>
/// Interaction logic for FavoritesView.xaml
/// </summary>
public partial class FavoritesView : ReactiveUserControl<FavoritesViewModel>
{
    public FavoritesView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this
                .BindCommand(
                    ViewModel,
                    viewModel => viewModel.CommandOpenFavoriteEditorDialog,
                    view => view.ButtonChangeFavorites)
                .DisposeWith(disposable);

            // Each view model assigned to the view has its refresh signal merged into one stream.
            this
                .WhenAnyValue(x => x.ViewModel)
                .SelectMany(vm => vm.RequestFavoritesViewRefresh)
                .Subscribe(_ =>
                {
                    // Refresh re-applies the collection view's sorting and filtering; nothing
                    // happens if the resource is missing, is not a CollectionViewSource, or has no
                    // View yet.
                    if (Resources["Favorites"] is CollectionViewSource cvs)
                    {
                        cvs.View?.Refresh();
                    }
                })
                .DisposeWith(disposable);

            this
                .WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
