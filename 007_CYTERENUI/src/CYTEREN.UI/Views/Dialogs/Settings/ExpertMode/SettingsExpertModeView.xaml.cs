/*
 * Code-behind for the expert mode settings dialog. On activation it wires the reset, save and
 * cancel buttons to view model commands, fills the data grid from ExpertModeSettingsProperties and
 * binds the search box both ways.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.Domain;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Dialogs.Settings.ExpertMode;

namespace CYTEREN.UI.Views.Dialogs.Settings.ExpertMode
{
	public partial class SettingsExpertModeView : ReactiveUserControl<SettingsExpertModeViewModel>
	{
		public SettingsExpertModeView()
		{
			InitializeComponent();

			this.WhenActivated(disposable =>
			{
				this.BindCommand(ViewModel, viewModel => viewModel.ResetSettingsCommand, view => view.ButtonResetSettings)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel.SaveCommand, view => view.ButtonSave)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
					.DisposeWith(disposable);

				this.OneWayBind(ViewModel, viewModel => viewModel.ExpertModeSettingsProperties, view => view.DataGridSettings.ItemsSource)
					.DisposeWith(disposable);

				// Because this binding runs both ways, typing updates SearchTerm, and changes the
				// view model makes to SearchTerm also appear in the text box.
				this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.TextBoxSearch.Text)
					.DisposeWith(disposable);
			});
		}
	}
}
