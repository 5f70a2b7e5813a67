/*
 * Links a group list to its view model while the control is active. A select-all check box selects
 * or clears every listed group, and a left click on a row toggles that group through the view
 * model's command. The list contents, the selected count and the search text are bound to
 * view-model properties. Every subscription ends when the control deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.UI.ViewModels.Widgets.Favorites.Editor;
using CYTEREN.Utils.Extensions;
using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.Favorites.Editor;

public partial class FavoriteEditorGroupTabView : ReactiveUserControl<FavoriteEditorGroupTabViewModel>
{
    public FavoriteEditorGroupTabView()
    {
        InitializeComponent();

        this.WhenActivated(
            disposable =>
            {
                // Unchecking select-all raises Unchecked if it was checked, which clears
                // SelectedGroups. Setting the output lets the view model's waiting call finish.
                ViewModel!.ClearSelection.RegisterHandler(
                    interaction =>
                    {
                        CheckBoxSelectAll.IsChecked = false;
                        ListBoxGroups.SelectedItems.Clear();
                        interaction.SetOutput(Unit.Default);
                    }).DisposeWith(disposable);


                CheckBoxSelectAll.Events().Checked.Subscribe(_ =>
                {
                    // Groups the list already shows as selected are skipped. SelectAll then marks
                    // every row in the list.
                    foreach (OneHubGroup group in ListBoxGroups.Items)
                    {
                        if (!ListBoxGroups.SelectedItems.Contains(group))
                        {
                            ViewModel!.SelectedGroups.Add(group);
                        }
                    }

                    ListBoxGroups.SelectAll();
                }).DisposeWith(disposable);

                CheckBoxSelectAll.Events().Unchecked.Subscribe(_ =>
                {
                    ViewModel!.SelectedGroups.Clear();
                    ListBoxGroups.UnselectAll();
                }).DisposeWith(disposable);

                ListBoxGroups.Events().PreviewMouseLeftButtonUp
                    .Select(OneHubGroup? (e) =>
                    {
                        // A hit on a check box, or anything inside one, returns null and is
                        // dropped, so that click does not also toggle the row.
                        HitTestResult? hit = VisualTreeHelper.HitTest(ListBoxGroups, e.GetPosition(ListBoxGroups));

                        if (hit?.VisualHit is CheckBox || hit?.VisualHit?.GetVisualAncestor<CheckBox>() != null)
                            return null;

                        // The group comes from the enclosing row's DataContext. A click on empty
                        // space gives null and is filtered out before the command runs.
                        if (hit?.VisualHit?.GetVisualAncestor<ListBoxItem>()?.DataContext is OneHubGroup group)
                            return group;

                        return null;
                    })
                    .WhereNotNull()
                    .InvokeCommand(ViewModel!, x => x.CommandToggleSelection)
                    .DisposeWith(disposable);

                this.OneWayBind(
                        ViewModel,
                        viewModel => viewModel.Groups,
                        view => view.ListBoxGroups.ItemsSource)
                    .DisposeWith(disposable);

                this.OneWayBind(
                        ViewModel,
                        viewModel => viewModel.SelectedGroupsCount,
                        view => view.RunSelectedCount.Text)
                    .DisposeWith(disposable);

                // Two-way, so typing sets SearchTerm and view-model changes show in the text box.
                this
                    .Bind(
                        ViewModel,
                        viewModel => viewModel.SearchTerm,
                        view => view.TextBoxSearchGroups.Text)
                    .DisposeWith(disposable);
            });
    }
}
