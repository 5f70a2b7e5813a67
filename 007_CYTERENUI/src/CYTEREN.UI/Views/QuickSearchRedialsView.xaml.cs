using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.UI.ViewModels;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Views
{
    /// <summary>
    ///     Interaction logic for QuickSearchRedialsView.xaml
    /// </summary>
    public partial class QuickSearchRedialsView : ReactiveUserControl<QuickSearchRedialsViewModel>
    {
        public QuickSearchRedialsView()
        {
            InitializeComponent();

            // Focus is requested on every activation. Double-click and Return act only on a
            // selected RedialViewModel and do nothing otherwise. KeyUp fires once per release, so
            // holding Return places one call. Execute only runs the command once subscribed, hence
            // the inner Subscribe.
            this.WhenActivated(disposable =>
            {
                // Focus on ListBoxRedials so keyboard input goes to it.
                ListBoxRedials.SetFocus(true);

                // Place a call when the user double-clicked on an item in the ListBox.
                ListBoxRedials.Events().MouseDoubleClick
                    .Select(_ => ListBoxRedials.GetSelectedItem() as RedialViewModel)
                    .WhereNotNull()
                    .Subscribe(redial => redial.PlaceCallCommand.Execute().Subscribe())
                    .DisposeWith(disposable);

                // Place a call when the user pressed the return key.
                ListBoxRedials.Events().KeyUp
                    .Where(e => e.Key == Key.Return)
                    .Select(_ => ListBoxRedials.GetSelectedItem() as RedialViewModel)
                    .WhereNotNull()
                    .Subscribe(redial => redial.PlaceCallCommand.Execute().Subscribe())
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.Redials, view => view.ListBoxRedials.ItemsSource)
                    .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this,
                        x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
