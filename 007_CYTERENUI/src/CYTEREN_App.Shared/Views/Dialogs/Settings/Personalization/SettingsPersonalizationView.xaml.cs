using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Personalization;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Personalization
{
	/// <summary>
	///		Interaktionslogik für SettingsPersonalizationView.xaml
	/// </summary>
	public partial class SettingsPersonalizationView
	{
		#region Constructor (Public)

		/// <summary>
		///		Konstruktor.
		/// </summary>
		public SettingsPersonalizationView()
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
		///		Event aus dem <see cref="FrameworkElement.Loaded"/> getriggert wird.
		///	</summary>
		private void OnActivated(CompositeDisposable disposable)
		{
			this.BindCommand(ViewModel, viewModel => viewModel.SaveCommand  , view => view.ButtonSave)?  .DisposeWith(disposable);
			this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)?.DisposeWith(disposable);
		}
		#endregion

		#endregion
	}
}
