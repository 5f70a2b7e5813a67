/*
 * Code-behind for the voicemail settings panel, which holds no logic of its own: each activation
 * links two buttons to view-model commands and drops those links when the view deactivates.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Redirection.Controls
{
	/// <summary>
	///		Interaktionslogik für SettingsVoicemailView.xaml
	/// </summary>
	public partial class SettingsVoicemailView
	{
		#region Constructor (Public)

		/// <summary>
		///		Konstruktor.
		/// </summary>
		public SettingsVoicemailView()
		{
			InitializeComponent();

			// Lifecycle
			this.WhenActivated(OnActivated);
		}

		#endregion

		#region Methods (Public)

		#region Events

		/// <inheritdoc />
		///	<summary>
		///		Event aus dem <see cref="FrameworkElement.Loaded" /> getriggert wird.
		///	</summary>
		private void OnActivated(CompositeDisposable disposable)
		{
			// BindCommand runs the command on click and follows its can-execute state, so whether
			// the button is enabled is decided by the view model.
			this.BindCommand(ViewModel, viewModel => viewModel.CallVoicemailCommand, view => view.ButtonCallVoicemail)?.DisposeWith(disposable);
			this.BindCommand(ViewModel, viewModel => viewModel.OpenWebAppCommand     , view => view.ButtonOpenWebApp     )?.DisposeWith(disposable);
		}

		#endregion

		#endregion
	}
}
