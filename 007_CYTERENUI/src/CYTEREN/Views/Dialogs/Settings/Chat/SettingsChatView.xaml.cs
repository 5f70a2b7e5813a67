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
				ViewModel?.CloseSettings.RegisterHandler(interaction =>
				{
					var dialogResult = interaction.Input(Window.GetWindow(this));
					interaction.SetOutput(dialogResult);
				})
				.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel!.CommandSave, view => view.ButtonSave)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel!.CommandCancel, view => view.ButtonCancel)
					.DisposeWith(disposable);
			});
		}
	}
}
