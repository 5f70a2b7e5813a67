/*
 * Code-behind for the personalization settings dialog, which shows a list of section anchors
 * beside the full section content and scrolls the content to the chosen anchor. Button captions
 * are set once in the constructor, and every binding is made in OnActivated and released on
 * deactivation.
 */
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Personalization;
using System;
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

			// The captions are assigned as plain strings rather than bound, so they keep the text
			// that was current when the view was built.
			ButtonSave.Content = LocalizationResource.CommonSave;
			ButtonCancel.Content = LocalizationResource.CommonCancel;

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
			this.OneWayBind(ViewModel, viewModel => viewModel.Title          , view => view.TextBlockTitle.Text)?            .DisposeWith(disposable);
			// The same SettingSections collection feeds both the anchor list and the content
			// control, so a selected anchor is also an item of the content that can be scrolled
			// to.
			this.OneWayBind(ViewModel, viewModel => viewModel.SettingSections, view => view.ListBoxAnchors.ItemsSource)?      .DisposeWith(disposable);
			this.Bind      (ViewModel, viewModel => viewModel.SelectedAnchor , view => view.ListBoxAnchors.SelectedItem)?     .DisposeWith(disposable);
			this.OneWayBind(ViewModel, viewModel => viewModel.SettingSections, view => view.ItemsControlContent.ItemsSource)?.DisposeWith(disposable);
			// Null selections are dropped, and every other anchor change is passed to
			// BringItemIntoView on the content control.
			this.WhenAnyValue(x => x.ViewModel!.SelectedAnchor).WhereNotNull().Subscribe(ItemsControlContent.BringItemIntoView).DisposeWith(disposable);
			this.BindCommand(ViewModel, viewModel => viewModel.SaveCommand  , view => view.ButtonSave)?  .DisposeWith(disposable);
			this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)?.DisposeWith(disposable);
		}
		#endregion

		#endregion
	}
}
