/*
 * Displays a call group action as an icon and title, pulling both from the view model through
 * one-way bindings that exist only while the control is activated.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.OtherActions
{
    /// <summary>
    ///     Interaction logic for CallGroupActionView.xaml
    /// </summary>
    public partial class CallGroupActionView : ReactiveUserControl<CallGroupActionViewModel>
    {
        public CallGroupActionView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // One-way, so changes to the view model's image URI and title update the view, but
                // nothing in the view writes back.
                this.OneWayBind(ViewModel, viewModel => viewModel.ImageUri, view => view.SvgImageIcon.UriSource)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.Title, view => view.TextBlockTitle.Text)
                    .DisposeWith(disposable);
            });
        }
    }
}
