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
    public class FavoriteView : ReactiveUI.ReactiveUserControl<CYTEREN.UI.ViewModels.Widgets.Favorites.FavoriteViewModel>, System.Windows.Markup.IComponentConnector {
        
        
        #line 36 "..\..\..\..\..\..\Views\Widgets\Favorites\FavoriteView.xaml"
        internal CYTEREN.UI.Views.Widgets.Favorites.FavoriteView ControlFavorite;
        
        #line default
        #line hidden
        
        
        #line 102 "..\..\..\..\..\..\Views\Widgets\Favorites\FavoriteView.xaml"
        internal System.Windows.Controls.TextBlock TextBlockName;
        
        #line default
        #line hidden
        
        
        #line 109 "..\..\..\..\..\..\Views\Widgets\Favorites\FavoriteView.xaml"
        internal System.Windows.Controls.TextBlock TextBlockDescription;
        
        #line default
        #line hidden
        
        
        #line 149 "..\..\..\..\..\..\Views\Widgets\Favorites\FavoriteView.xaml"
        internal System.Windows.Controls.Button ButtonOpenContextMenu;
        
        #line default
        #line hidden
        
        
        #line 160 "..\..\..\..\..\..\Views\Widgets\Favorites\FavoriteView.xaml"
        internal System.Windows.Controls.Button ButtonChat;
        
        #line default
        #line hidden
        
        
        #line 172 "..\..\..\..\..\..\Views\Widgets\Favorites\FavoriteView.xaml"
        internal System.Windows.Controls.Button ButtonPlaceCall;
        
        #line default
        #line hidden
        
        
        #line 186 "..\..\..\..\..\..\Views\Widgets\Favorites\FavoriteView.xaml"
        internal System.Windows.Controls.Button ButtonForward;
        
        #line default
        #line hidden
        private bool _contentLoaded;

        /// <summary>
        /// FavoriteView
        /// </summary>
        public FavoriteView() {
            this.InitializeComponent();
            ReactiveUI.ViewForMixins.WhenActivated(this, OnActivated);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.8.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/CYTEREN App;component/views/widgets/favorites/favoriteview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\..\Views\Widgets\Favorites\FavoriteView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.8.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.8.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ControlFavorite = ((CYTEREN.UI.Views.Widgets.Favorites.FavoriteView)(target));
            return;
            case 2:
            this.TextBlockName = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 3:
            this.TextBlockDescription = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.ButtonOpenContextMenu = ((System.Windows.Controls.Button)(target));
            return;
            case 5:
            this.ButtonChat = ((System.Windows.Controls.Button)(target));
            return;
            case 6:
            this.ButtonPlaceCall = ((System.Windows.Controls.Button)(target));
            return;
            case 7:
            this.ButtonForward = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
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
