/*
 * Code-behind for the redirection settings dialog, which shows SettingSections twice: once as a
 * list of anchors and once as the content list. Selecting an anchor scrolls the matching content
 * item into view. Save and Cancel run the view model's commands.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Helper.Extensions;

namespace CYTEREN.UI.Views.Dialogs.Settings.Redirection;

/// <summary>
/// Interaction logic for SettingsRedirectionView.xaml
/// </summary>
public partial class SettingsRedirectionView
{
    public SettingsRedirectionView()
    {
        InitializeComponent();
        // Button captions come from localization resources and are set once here rather than
        // bound, so they keep whatever text they had at construction.
        ButtonSave.Content = LocalizationResource.CommonSave;
        ButtonCancel.Content = LocalizationResource.CommonCancel;
        this.WhenActivated(OnActivated);
    }

    private void OnActivated(CompositeDisposable disposable)
    {
        this.OneWayBind(ViewModel, viewModel => viewModel.Title, view => view.TextBlockTitle.Text)
            .DisposeWith(disposable);
        this.OneWayBind(ViewModel, viewModel => viewModel.SettingSections, view => view.ListBoxAnchors.ItemsSource)
            .DisposeWith(disposable);
        // Two-way, so picking an item in the list updates SelectedAnchor, and setting
        // SelectedAnchor in the view model moves the list selection.
        this.Bind(ViewModel, viewModel => viewModel.SelectedAnchor, view => view.ListBoxAnchors.SelectedItem)
            .DisposeWith(disposable);
        this.OneWayBind(ViewModel, viewModel => viewModel.SettingSections, view => view.ItemsControlContent.ItemsSource)
            .DisposeWith(disposable);
        // Each non-null anchor, whether picked in the list or set by the view model, is passed to
        // BringItemIntoView on the content list; null selections are skipped.
        this.WhenAnyValue(x => x.ViewModel!.SelectedAnchor)
            .WhereNotNull()
            .Subscribe(ItemsControlContent.BringItemIntoView)
            .DisposeWith(disposable);
        this.BindCommand(ViewModel, viewModel => viewModel.SaveCommand, view => view.ButtonSave)
            .DisposeWith(disposable);
        this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
            .DisposeWith(disposable);
    }
}
