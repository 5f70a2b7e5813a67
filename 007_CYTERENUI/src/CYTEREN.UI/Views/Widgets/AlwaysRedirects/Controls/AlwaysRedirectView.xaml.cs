/*
 * Renders one redirection row: a checkbox driven by IsEnabled, an image shown only for group
 * redirects, and the source and friendly destination texts. The checkbox never toggles itself. Its
 * mouse press is swallowed and ToggleRedirectionCommand runs instead, so the tick changes only
 * when the view model's IsEnabled changes.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.AlwaysRedirects.Controls;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace CYTEREN.UI.Views.Widgets.AlwaysRedirects.Controls
{
    public partial class AlwaysRedirectView : ReactiveUserControl<AlwaysRedirectViewModel>
    {
        public AlwaysRedirectView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Marking the press handled stops the checkbox from flipping its own IsChecked.
                // For example, clicking an unticked box runs the command, and the box becomes
                // ticked only if the command sets IsEnabled to true.
                this.CheckBoxRedirection.Events()
                    .PreviewMouseDown
                    .Select(e => { e.Handled = true; return Unit.Default; })
                    .InvokeCommand(ViewModel, x => x.ToggleRedirectionCommand)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                        viewModel => viewModel.IsEnabled,
                        view => view.CheckBoxRedirection.IsChecked)
                    .DisposeWith(disposable);

                // The converter turns true into Visible, and false hides the group image.
                this.OneWayBind(ViewModel,
                        viewModel => viewModel.IsGroupRedirect,
                        view => view.ImageGroupRedirect.Visibility,
                        vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                        viewModel => viewModel.Source,
                        view => view.TextBlockSource.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                        viewModel => viewModel.FriendlyDestination,
                        view => view.TextBlockDestination.Text)
                    .DisposeWith(disposable);

                // DataContext follows ViewModel, so any XAML bindings in this row see the same
                // view model.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
