/*
 * Connects the update notification's buttons to view model commands and shows its title and image.
 * This happens only while the view is active. All bindings are tied to the activation scope, so
 * deactivating the view removes them together.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;

using ReactiveUI;
using CYTEREN.UI.ViewModels.FocusArea.Controls;

namespace CYTEREN.UI.Views.FocusArea.Controls;

/// <summary>
/// Interaktionslogik für UpdateNotificationView.xaml
/// </summary>
public partial class UpdateNotificationView
{
	/// <summary>
	/// Initialisiert eine neue Instanz der <see cref="UpdateNotificationView"/> Klasse.
	/// </summary>
	public UpdateNotificationView()
	{
		InitializeComponent();
		this.WhenActivated(disposable =>
		{
			// BindCommand also follows the command's CanExecute, so the button is disabled
			// whenever removal is not allowed.
			this.BindCommand(
					ViewModel,
					viewModel => viewModel.CommandRemoveNotification,
					view => view.ButtonRemoveNotification)
				.DisposeWith(disposable);

			this.BindCommand(
					ViewModel,
					viewModel => viewModel.CommandShowAboutDialog,
					view => view.ButtonOpenAboutDialog)
				.DisposeWith(disposable);

			// "Remind later" runs the same remove command as the close button, so both dismiss the
			// notification in the same way.
			this.BindCommand(
					ViewModel,
					viewModel => viewModel.CommandRemoveNotification,
					view => view.ButtonRemindLater)
				.DisposeWith(disposable);

			// The view model's Title is shown in the version text block.
			this.OneWayBind(ViewModel,
					viewModel => viewModel.Title,
					view => view.TextBlockVersion.Text)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel,
					viewModel => viewModel.ImageUri,
					view => view.Image.Source
				)
				.DisposeWith(disposable);
		});
	}
}
