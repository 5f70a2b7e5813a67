/*
 * Code-behind for the display settings panel: the constructor fills the theme and culture
 * drop-downs with their fixed choices, and each activation ties two drop-downs and three check
 * boxes to the view model with two-way bindings, released when the activation ends.
 */
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Personalization.Controls;
using System;
using System.Reactive.Disposables;
using System.Windows;

namespace CYTEREN.UI.Views.Dialogs.Settings.Personalization.Controls
{
	/// <summary>
	///		Interaktionslogik für SettingsPersonalizationDisplay.xaml
	/// </summary>
	public partial class SettingsPersonalizationDisplayView
	{
		#region Constructor (Public)

		/// <summary>
		///		Konstruktor.
		/// </summary>
		public SettingsPersonalizationDisplayView()
		{
			InitializeComponent();

			// Lists every value of the Theme enum, so the selected item is itself a Theme value
			// that the binding to SelectedTheme can pass through unchanged.
			ComboBoxThemes.ItemsSource = Enum.GetValues<Theme>();
			ComboBoxCultures.ItemsSource = LocalizationManager.SupportedCultures;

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
			// Each two-way binding is added to the activation's disposable, so it ends on
			// deactivation and is created again on the next activation.
			this.Bind(ViewModel, viewModel => viewModel.SelectedTheme   , view => view.ComboBoxThemes                       .SelectedItem  )?.DisposeWith(disposable);
			this.Bind(ViewModel, viewModel => viewModel.SelectedCulture , view => view.ComboBoxCultures                     .SelectedItem  )?.DisposeWith(disposable);
			this.Bind(ViewModel, viewModel => viewModel.StartMinimized    , view => view.CheckBoxStartMinimized   .IsChecked     )?.DisposeWith(disposable);
			this.Bind(ViewModel, viewModel => viewModel.MinimizeToTrayIcon, view => view.CheckBoxMinimizeToTrayIcon.IsChecked     )?.DisposeWith(disposable);
			this.Bind(ViewModel, viewModel => viewModel.ShowWindowTopmost , view => view.CheckBoxShowWindowTopmost.IsChecked             )?.DisposeWith(disposable);
		}

		#endregion

		#endregion
	}
}
