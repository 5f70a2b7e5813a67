/*
 * Connects the favorites editor view to its ReactiveUI view model for as long as the view is
 * active. It handles the view model's ScrollToBottom interaction by scrolling the category list.
 * Popup button clicks become IsPopupAddCategoryOpen values, and the category name box gets focus
 * when the popup opens. Commands, item sources, tab child view models and two-way properties are
 * then bound. Every subscription is added to the activation's disposable, so deactivation tears
 * all of them down.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ReactiveUI;
using CYTEREN.UI.Controls;
using CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Views.Widgets.Favorites.Editor;

public partial class FavoriteEditorView : ReactiveUserControl<FavoriteEditorViewModel>
{
    public FavoriteEditorView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // The scroll handler is registered against the view model present at activation, while
            // the bindings below follow ViewModel changes themselves.
            if (ViewModel is not null)
            {
                ViewModel.ScrollToBottom
                    .RegisterHandler(interaction =>
                    {
                        // Background priority defers the scroll until pending layout and render
                        // work for newly added items has run, so the new container exists.
                        Dispatcher.BeginInvoke(() =>
                        {
                            // Forcing layout generates item containers now, so ContainerFromIndex
                            // can find the last one.
                            ItemsControlCategory.UpdateLayout();

                            // With three categories lastIndex is 2. An empty list gives -1 and
                            // falls through to the ScrollViewer fallback.
                            int lastIndex = ItemsControlCategory.Items.Count - 1;
                            if (lastIndex >= 0 &&
                                ItemsControlCategory.ItemContainerGenerator.ContainerFromIndex(lastIndex) is
                                    FrameworkElement container)
                            {
                                container.BringIntoView();
                            }
                            else
                            {
                                // This is used when the list is empty or the last container was
                                // not generated. The null-conditional call does nothing if no
                                // ScrollViewer is found in the visual tree.
                                ItemsControlCategory.GetVisualDescendent<ScrollViewer>()?.ScrollToBottom();
                            }
                        }, DispatcherPriority.Background);
                        // Output is set at once, outside the deferred work, so the view model's
                        // awaited interaction completes without waiting for the scroll. An
                        // interaction whose handler sets no output is treated by ReactiveUI as
                        // unhandled.
                        interaction.SetOutput(Unit.Default);
                    })
                    .DisposeWith(disposable);
            }

            // CATEGORY - OPEN ADD CATEGORY POPUP
            ButtonOpenCategoryPopup
                .Events()
                .Click
                .Select(_ => true)
                .BindTo(ViewModel, x => x.IsPopupAddCategoryOpen)
                .DisposeWith(disposable);
            
            // CATEGORY - CLOSE ADD CATEGORY POPUP
            ButtonCloseCategoryPopup
                .Events()
                .Click
                .Select(_ =>
                    false)
                .BindTo(ViewModel, x => x.IsPopupAddCategoryOpen)
                .DisposeWith(disposable);

            // CATEGORY - FOCUS CATEGORY NAME WHEN POPUP OPENS
            Observable
                .FromEventPattern<EventHandler, EventArgs>(
                    h => PopupAddCategory.Opened += h,
                    h => PopupAddCategory.Opened -= h)
                .Subscribe(_ => Keyboard.Focus(TextBoxCategoryName))
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandAddFavorites, view => view.ButtonAddFavorites)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, viewModel => viewModel.CommandAddFavoriteCategory, view => view.ButtonAddCategory)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, viewModel => viewModel.SubmitAsyncCommand, view => view.ButtonSubmit)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
                .DisposeWith(disposable);
            
            // The same category collection feeds both the combo box and the category list, so a
            // newly added category shows up in both.
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.FavoriteCategoryViewModels,
                    view => view.ComboBoxCategories.ItemsSource)
                .DisposeWith(disposable);
            
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.UserTabViewModel,
                    view => view.ContentControlUser.ViewModel)
                .DisposeWith(disposable);
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.GroupTabViewModel,
                    view => view.ContentControlGroup.ViewModel)
                .DisposeWith(disposable);
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.DirectCallTabViewModel,
                    view => view.ContentControlDirectCall.ViewModel)
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.FavoriteCategoryViewModels,
                    view => view.ItemsControlCategory.ItemsSource)
                .DisposeWith(disposable);

            // The enum is cast straight to a tab index, so tab order must match the
            // FavoriteEditorMode values; for example, a mode with value 1 selects the second tab.
            this.Bind(
                    ViewModel,
                    viewModel => viewModel.Mode,
                    view => view.TabControl.SelectedIndex,
                    mode => (int)mode,
                    mode => (FavoriteEditorMode)mode
                )
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, viewModel => viewModel.SelectedFavoriteCategoryViewModel,
                    view => view.ComboBoxCategories.SelectedItem)
                .DisposeWith(disposable);
            
            // Because this binding is two-way, any change to the popup's IsOpen made in the view,
            // and not only the button clicks, flows back to the view model.
            this.Bind(ViewModel, viewModel => viewModel.IsPopupAddCategoryOpen,
                    view => view.PopupAddCategory.IsOpen)
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, viewModel => viewModel.CategoryNameToBeAdded,
                    view => view.TextBoxCategoryName.Text)
                .DisposeWith(disposable);
            
            // DataContext is kept in step with ViewModel so that plain XAML bindings in the markup
            // resolve against the same view model.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
