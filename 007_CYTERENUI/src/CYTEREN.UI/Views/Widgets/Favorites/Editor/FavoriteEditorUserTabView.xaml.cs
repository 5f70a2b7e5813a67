/*
 * Keeps a user list box, a select-all check box and a search box in step with the editor's view
 * model while the view is active. Row clicks become a toggle command carrying that row's user,
 * while the check box changes the view model's selection directly and mirrors it in the list box.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ReactiveUI;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Views.Widgets.Favorites.Editor;

public partial class FavoriteEditorUserTabView : ReactiveUserControl<FavoriteEditorUserTabViewModel>
{
    public FavoriteEditorUserTabView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Resets both the check box and the list box selection, then sets an output so the
            // interaction counts as handled.
            ViewModel!.ClearSelection.RegisterHandler(interaction =>
            {
                CheckBoxSelectAll.IsChecked = false;
                ListBoxUsers.SelectedItems.Clear();
                interaction.SetOutput(Unit.Default);
            }).DisposeWith(disposable);

            // The membership test runs before SelectAll, so only users not yet highlighted in the
            // list box are added to the view model collection.
            CheckBoxSelectAll.Events().Checked.Subscribe(_ =>
            {
                foreach (OneHubUser item in ListBoxUsers.Items)
                {
                    if (!ListBoxUsers.SelectedItems.Contains(item))
                    {
                        ViewModel!.SelectedUsers.Add(item);
                    }
                }
                ListBoxUsers.SelectAll();
            }).DisposeWith(disposable);

            CheckBoxSelectAll.Events().Unchecked.Subscribe(_ =>
            {
                ViewModel!.SelectedUsers.Clear();
                ListBoxUsers.UnselectAll();
            }).DisposeWith(disposable);

            // Uses the preview release event to see the click before the list box does; null
            // results are dropped.
            ListBoxUsers.Events().PreviewMouseLeftButtonUp
                .Select(GetClickedUser)
                .WhereNotNull()
                .InvokeCommand(ViewModel!, x => x.CommandToggleSelection)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Users,
                    view => view.ListBoxUsers.ItemsSource)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.SelectedUsersCount,
                    view => view.RunSelectedCount.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel,
                    viewModel => viewModel.SearchTerm,
                    view => view.TextBoxSearchUsers.Text)
                .DisposeWith(disposable);
        });
    }

    private OneHubUser? GetClickedUser(MouseButtonEventArgs e)
    {
        var test = VisualTreeHelper.HitTest(ListBoxUsers, e.GetPosition(ListBoxUsers));
        // A hit on a check box or anything inside one is left to the check box.
        if (test?.VisualHit is CheckBox || test?.VisualHit?.GetVisualAncestor<CheckBox>() is not null)
        {
            return null;
        }

        // Clicks on empty space outside any row find no container and give null.
        var container = test?.VisualHit?.GetVisualAncestor<ListBoxItem>();

        return container?.DataContext as OneHubUser;
    }
}
