/*
 * Shows the Apple app's connection data as read-only text: the host, the login id, the web port,
 * and the port taken from UciPort. Each value is copied one way from the view model.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Extras.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Extras.Controls
{
	/// <summary>
	/// The connection data of the Apple app.
	/// </summary>
	public partial class SettingsExtrasAppleView : ReactiveUserControl<SettingsExtrasAppleViewModel>
	{
		public SettingsExtrasAppleView()
		{
			InitializeComponent();

			// One-way bindings keep the text blocks from editing the view model. They are disposed
			// when the view deactivates.
			this.WhenActivated(disposable =>
			{
				this.OneWayBind(ViewModel, viewModel => viewModel.NetworkHost, view => view.TextBlockServer.Text)
					.DisposeWith(disposable);

				this.OneWayBind(ViewModel, viewModel => viewModel.LoginId, view => view.TextBlockLoginId.Text)
					.DisposeWith(disposable);

				this.OneWayBind(ViewModel, viewModel => viewModel.WebPort, view => view.TextBlockWebPort.Text)
					.DisposeWith(disposable);

				this.OneWayBind(ViewModel, viewModel => viewModel.UciPort, view => view.TextBlockPort.Text)
					.DisposeWith(disposable);
			});
		}
	}
}
