/*
 * Shows one redirect as a reactive WPF control. While the control is active, checkbox clicks run
 * the view model's toggle command, and view model properties drive the checkbox state, the
 * visibility of the row, group icon and timeout box, and the timeout and number texts. Every
 * subscription is tied to the activation's disposable, so all of them end together.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Widgets.Redirects.Controls;

namespace CYTEREN.UI.Views.Widgets.Redirects.Controls;

public partial class RedirectView : ReactiveUserControl<RedirectViewModel>
{
    public RedirectView()
    {
        InitializeComponent();

        // Bindings are made on activation, not in the constructor body, so they follow the
        // control's active lifetime.
        this.WhenActivated(disposable =>
        {
            CheckBoxRedirection.Events()
                .Click
                .Select(e =>
                {
                    // The click is marked handled so it goes no further, and it is reduced to Unit
                    // so the command gets no argument.
                    e.Handled = true;
                    return Unit.Default;
                })
                .InvokeCommand(ViewModel, x => x.ToggleRedirectionCommand)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.IsEnabled,
                    view => view.CheckBoxRedirection.IsChecked)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Visible,
                    view => view.Visibility,
                    vmValue => vmValue ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel,
                    viewModel => viewModel.IsGroupRedirect,
                    view => view.ImageGroupRedirect.Visibility,
                    vmValue => vmValue ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);

            // A 30-second timeout shows as "30" and then the localized seconds word; a fractional
            // value such as 1.5 keeps its decimals.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.Timeout,
                    view => view.TextBlockTimeout.Text,
                    timeout => $"{timeout.TotalSeconds} {LocalizationResource.CommonSeconds}")
                .DisposeWith(disposable);

            // Only Cfna redirects show the timeout box; any other type collapses it.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.RedirectType,
                    view => view.BorderTimeout.Visibility,
                    redirectType => redirectType == OneHubRedirectType.Cfna ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);

            // A phone number of 100 and a destination of 200 give "100 → 200", and the text is
            // rebuilt when either value changes.
            this.WhenAnyValue(
                    x => x.ViewModel.PhoneNumber,
                    x => x.ViewModel.Destination,
                    (phoneNumber, destination) => $"{phoneNumber} → {destination}")
                .BindTo(this, x => x.TextBlockRedirection.Text)
                .DisposeWith(disposable);

            // This lets XAML bindings use the same view model object as these code bindings.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
