/*
 * Shows the widget's list of groups by handing the view model's Groups collection to an items
 * control while the view is active.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Groups;

namespace CYTEREN.UI.Views.Widgets.Groups
{
    public partial class GroupsView
    {
        public GroupsView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // The items control renders each entry of this collection as one item.
                this.OneWayBind(ViewModel, viewModel => viewModel.Groups, view => view.ItemsControlGroups.ItemsSource)
                    .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
