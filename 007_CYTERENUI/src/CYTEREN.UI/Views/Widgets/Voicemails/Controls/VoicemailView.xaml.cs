/*
 * Displays one voicemail entry. The name, number, date, time, duration and group come from the
 * view model's EntryProxy, two buttons run the place-call and show-related-chat commands, and a
 * context menu is built from the view model's entries when it is requested. Every binding is
 * created inside WhenActivated and tied to its disposable, so it lives only while the control is
 * active. The group border shows only for a group call with a non-empty group name.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Helper;
using CYTEREN.UI.ViewModels.Widgets.Voicemails.Controls;

namespace CYTEREN.UI.Views.Widgets.Voicemails.Controls;

public partial class VoicemailView : ReactiveUserControl<VoicemailViewModel>
{
    public VoicemailView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Each context-menu opening event is passed on together with this control and the view
            // model's entries; with no view model, null entries are passed.
            this.Events().ContextMenuOpening
                .Subscribe(e => ContextMenuHelper.ShowContextMenu(e, this, ViewModel?.ContextMenuEntries))
                .DisposeWith(disposable);

            // BindCommand sets the button's command, so a click runs it and the button follows its
            // CanExecute state.
            this.BindCommand(ViewModel, viewModel => viewModel.PlaceCallCommand, view => view.ButtonPlaceCall)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.ShowRelatedChatCommand, view => view.ButtonShowRelatedChat)
                .DisposeWith(disposable);

            // These bindings read through EntryProxy, so they update when either the view model or
            // the proxy's values change.
            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.Name, view => view.TextBlockName.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.PhoneNumber, view => view.TextBlockNumber.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.Date, view => view.TextBlockDate.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.Time, view => view.TextBlockTime.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.Duration, view => view.TextBlockDuration.Text)
                .DisposeWith(disposable);
            
            // Group name binding
            this.OneWayBind(ViewModel, viewModel => viewModel.EntryProxy.GroupName, view => view.TextBlockGroup.Text)
                .DisposeWith(disposable);

            // Bind Border visibility based on group call and group name
            this.WhenAnyValue(
                    x => x.ViewModel.EntryProxy.IsGroupCall,
                    x => x.ViewModel.EntryProxy.GroupName,
                    (isGroupCall, groupName) => isGroupCall && !String.IsNullOrEmpty(groupName))
                .BindTo(this, view => view.BorderGroup.Visibility, vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            // Mirrors ViewModel into DataContext for bindings declared in XAML.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, view => view.DataContext)
                .DisposeWith(disposable);
        });
    }
}
