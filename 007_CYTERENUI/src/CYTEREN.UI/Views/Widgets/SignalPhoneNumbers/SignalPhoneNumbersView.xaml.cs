/*
 * Lists a view model's Signal phone numbers in an items control, binding only while the control is
 * activated and releasing each subscription on deactivation.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using NLog;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.SignalPhoneNumbers;

namespace CYTEREN.UI.Views.Widgets.SignalPhoneNumbers;

public partial class SignalPhoneNumbersView : ReactiveUserControl<SignalPhoneNumbersViewModel>
{
    public SignalPhoneNumbersView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.SignalPhoneNumbers, view => view.ItemsControlSignalPhoneNumbers.ItemsSource)
                .DisposeWith(disposable);

            // Keeps DataContext equal to the current ViewModel, including later replacements, so
            // bindings declared in XAML resolve against it.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, view => view.DataContext)
                .DisposeWith(disposable);
        });
    }
}
