/*
 * Code-behind for the Microsoft extras settings panel: on activation it handles the view model's
 * contact-folder interaction, binds four buttons to commands, and shows the connection state,
 * account name and preferred contact folders.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Extras.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Extras.Controls
{
	public partial class SettingsExtrasMicrosoftView : ReactiveUserControl<SettingsExtrasMicrosoftViewModel>
	{
		public SettingsExtrasMicrosoftView()
		{
			InitializeComponent();

			this.WhenActivated(disposable =>
			{
				// If ViewModel is still null at activation, no handler is registered. Otherwise
				// the interaction's input, which is a function, is called with the window hosting
				// this control, and its result becomes the output.
				ViewModel?.OpenContactFolders.RegisterHandler(interaction =>
				{
					var dialogResult = interaction.Input(Window.GetWindow(this));
					interaction.SetOutput(dialogResult);
				})
				.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel.CommandConnect, view => view.ButtonConnect)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel.CommandDisconnect, view => view.ButtonDisconnect)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel.CommandSynchronize, view => view.ButtonSynchronize)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenContactFolders, view => view.ButtonOpenFolderDialog)
					.DisposeWith(disposable);

				// While disconnected the options panel is collapsed, so it takes no layout space.
				this.OneWayBind(ViewModel, viewModel => viewModel.IsConnected, view => view.StackPanelOptions.Visibility, isConnected => isConnected ? Visibility.Visible : Visibility.Collapsed)
					.DisposeWith(disposable);

				this.OneWayBind(ViewModel, viewModel => viewModel.ConnectedUsername, view => view.TextBoxAccount.Text)
					.DisposeWith(disposable);

				this.OneWayBind(ViewModel, viewModel => viewModel.PreferredContactFolders, view => view.ItemsControlPreferredContactFolders.ItemsSource)
					.DisposeWith(disposable);
			});
		}
	}
}
