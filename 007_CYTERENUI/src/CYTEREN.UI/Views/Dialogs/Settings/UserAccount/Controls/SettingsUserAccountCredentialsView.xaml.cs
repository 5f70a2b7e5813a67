/*
 * On activation, binds the credentials control to its view model: the change-password button, a
 * read-only network host text box, and a two-way auto-start checkbox.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.UserAccount.Controls;

public partial class SettingsUserAccountCredentialsView
{
	public SettingsUserAccountCredentialsView()
	{
		InitializeComponent();

		this.WhenActivated((CompositeDisposable disposable) => {
			this.BindCommand(
					ViewModel,
					vm => vm.CommandChangePassword,
					view => view.ButtonChangePassword)
				.DisposeWith(disposable);

			this.OneWayBind(
					ViewModel,
					vm => vm.NetworkHost,
					view => view.TextBoxNetworkHost.Text)
				.DisposeWith(disposable);

			this.Bind(
					ViewModel,
					vm => vm.StartAutomatically,
					view => view.CheckBoxStartAutomatically.IsChecked)
				.DisposeWith(disposable);

			// Setting the view model as DataContext lets plain XAML bindings reach it, and the
			// DataContext follows every later ViewModel reassignment, not just the value at
			// activation.
			this.WhenAnyValue(x => x.ViewModel)
				.BindTo(this, x => x.DataContext)
				.DisposeWith(disposable);
		});
	}
}
