using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Chat;

namespace CYTEREN.UI.Views.Dialogs.Settings.Chat
{
	public partial class SettingsChatView : ReactiveUserControl<SettingsChatViewModel?>
	{
		public SettingsChatView()
		{
			InitializeComponent();

			this.WhenActivated(disposable =>
			{
				this.BindCommand(ViewModel, viewModel => viewModel!.SaveCommand, view => view.ButtonSave)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel!.CancelCommand, view => view.ButtonCancel)
					.DisposeWith(disposable);
			});
		}
	}
}
