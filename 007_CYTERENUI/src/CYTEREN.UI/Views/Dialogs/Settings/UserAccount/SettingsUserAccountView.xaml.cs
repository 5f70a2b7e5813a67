/*
 * Builds the user-account settings page. The Save and Cancel captions are set once from localized
 * resources, and on activation the title, sections, selected anchor and commands are bound. The
 * same sections feed both the anchor list and the content panel, so picking an anchor scrolls its
 * content into view.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount;

namespace CYTEREN.UI.Views.Dialogs.Settings.UserAccount;

public partial class SettingsUserAccountView
{
	public SettingsUserAccountView()
	{
		InitializeComponent();

		ButtonSave.Content = LocalizationResource.CommonSave;
		ButtonCancel.Content = LocalizationResource.CommonCancel;

		this.WhenActivated(
			(CompositeDisposable disposables) => {
				this.OneWayBind(ViewModel, vm => vm.Title, view => view.TextBlockTitle.Text).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.SettingSections, view => view.ListBoxAnchors.ItemsSource).DisposeWith(disposables);
				// Two-way binding means a click in the list updates the view model, and a
				// selection set in the view model shows in the list.
				this.Bind(ViewModel, vm => vm.SelectedAnchor, view => view.ListBoxAnchors.SelectedItem).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.SettingSections, view => view.ItemsControlContent.ItemsSource).DisposeWith(disposables);
				// Each non-null anchor selection scrolls the matching content item into view,
				// while a cleared selection is filtered out and leaves the scroll position
				// unchanged.
				this.WhenAnyValue(x => x.ViewModel!.SelectedAnchor)
					.WhereNotNull()
					.Subscribe(ItemsControlContent.BringItemIntoView)
					.DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.SaveCommand, view => view.ButtonSave).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.CancelCommand, view => view.ButtonCancel).DisposeWith(disposables);
			});
	}
}
