#pragma warning disable 1591

using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Favorites;

namespace CYTEREN.UI.Views.Widgets.Favorites {
    
    
    /// <summary>
    /// FavoriteView
    /// </summary>
    public partial class FavoriteView : ReactiveUI.ReactiveUserControl<CYTEREN.UI.ViewModels.Widgets.Favorites.FavoriteViewModel> {
        
        /// <summary>
        /// FavoriteView
        /// </summary>
        public FavoriteView() {
            this.InitializeComponent();
            ReactiveUI.ViewForMixins.WhenActivated(this, OnActivated);
        }

        private void OnActivated(CompositeDisposable disposable) {
            this.Events().ContextMenuOpening
                .Cast<object>()
                .InvokeCommand<object, Unit, FavoriteViewModel>(this.ViewModel, x => x.CommandOpenContextMenu)
                .DisposeWith(disposable);
            this.Events().MouseLeftButtonDown
                .InvokeCommand<System.Windows.Input.MouseButtonEventArgs, Unit, FavoriteViewModel>(this.ViewModel, x => x.CommandClick)
                .DisposeWith(disposable);

            this.BindCommand(this.ViewModel, viewModel => viewModel.CommandOpenContextMenu, view => view.ButtonOpenContextMenu)
                .DisposeWith(disposable);
            this.BindCommand(this.ViewModel, viewModel => viewModel.EntityStatusViewModel.ShowRelatedChatCommand, view => view.ButtonChat)
                .DisposeWith(disposable);
            this.BindCommand(this.ViewModel, viewModel => viewModel.EntityStatusViewModel.PlacePrimaryCallCommand, view => view.ButtonPlaceCall)
                .DisposeWith(disposable);
            this.BindCommand(this.ViewModel, viewModel => viewModel.ForwardCallCommand, view => view.ButtonForward)
                .DisposeWith(disposable);

            this.OneWayBind(this.ViewModel, viewModel => viewModel.FavoriteName, view => view.TextBlockName.Text)
                .DisposeWith(disposable);
            this.OneWayBind(this.ViewModel, viewModel => viewModel.FavoriteName, view => view.TextBlockName.ToolTip)
                .DisposeWith(disposable);
            this.OneWayBind(this.ViewModel, viewModel => viewModel.AdditionalInfo, view => view.TextBlockDescription.Text)
                .DisposeWith(disposable);
            this.OneWayBind(this.ViewModel, viewModel => viewModel.AdditionalInfo, view => view.TextBlockDescription.ToolTip)
                .DisposeWith(disposable);
            this.OneWayBind(this.ViewModel, viewModel => viewModel.EntityStatusViewModel.PrimaryPhoneNumber, view => view.ButtonPlaceCall.ToolTip)
                .DisposeWith(disposable);
        }
    }
}

#pragma warning restore 1591
