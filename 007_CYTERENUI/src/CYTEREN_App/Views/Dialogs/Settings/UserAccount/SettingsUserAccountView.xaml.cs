using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount;

namespace CYTEREN.UI.Views.Dialogs.Settings.UserAccount;

public partial class SettingsUserAccountView
{
	public SettingsUserAccountView()
	{
		InitializeComponent();

		this.WhenActivated(
			(CompositeDisposable disposables) => {
			});
	}
}
