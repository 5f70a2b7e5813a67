/*
 * Lists the contact folder view models in an items control and ties the save and cancel buttons to
 * the dialog's submit and cancel commands.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Extras.Dialogs;

namespace CYTEREN.UI.Views.Dialogs.Settings.Extras.Dialogs
{
	/// <summary>
	/// The dialog to choose the preferred Outlook contact folders.
	/// </summary>
	public partial class SettingsExtrasContactFoldersView : ReactiveUserControl<SettingsExtrasContactFoldersViewModel>
	{
		public SettingsExtrasContactFoldersView()
		{
			InitializeComponent();

			// The button captions are set once in code from the localization resources, before
			// activation and without bindings.
			ButtonSave.Content = LocalizationResource.CommonSave;
			ButtonCancel.Content = LocalizationResource.CommonCancel;

			this.WhenActivated(disposable =>
			{
				this.OneWayBind(ViewModel, viewModel => viewModel.ContactFolderViewModels, view => view.ItemsControlContactFolders.ItemsSource)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel.SubmitCommand, view => view.ButtonSave)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
					.DisposeWith(disposable);
			});
		}
	}
}
