/*
 * Binds the browser settings dialog, which has a title, a list of section anchors, the section
 * content, and save and cancel buttons. The same SettingSections collection feeds both the anchor
 * list and the content, and choosing an anchor scrolls the content toward it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Browser;

namespace CYTEREN.UI.Views.Dialogs.Settings.Browser;

/// <summary>
/// Interaction logic for SettingsBrowserView.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class SettingsBrowserView : ReactiveUserControl<SettingsBrowserViewModel>
{
    public SettingsBrowserView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.Title, view => view.TextBlockTitle.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.SettingSections, view => view.ListBoxAnchors.ItemsSource)
                .DisposeWith(disposable);
            // This binding is two-way, so the selection can be set from the list or from the view
            // model, and both paths trigger the scroll below.
            this.Bind(ViewModel, viewModel => viewModel.SelectedAnchor, view => view.ListBoxAnchors.SelectedItem)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.SettingSections, view => view.ItemsControlContent.ItemsSource)
                .DisposeWith(disposable);
            // A null selection is filtered out, so clearing it leaves the scroll position
            // unchanged.
            this.WhenAnyValue(x => x.ViewModel!.SelectedAnchor)
                .WhereNotNull()
                .Subscribe(ItemsControlContent.BringItemIntoView)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.SaveCommand, view => view.ButtonSave)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
                .DisposeWith(disposable);
        });
    }
}
