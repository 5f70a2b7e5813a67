/*
 * Connects the floating call manager's extras menu to its view model through ReactiveUI, only
 * while the control is active. DTMF keypad clicks become play-DTMF command calls, and six buttons
 * are bound to commands. The DTMF expander's visibility and the web view list follow view model
 * properties. All subscriptions share one disposable, so they are released together when the
 * control deactivates.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Extras;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

public partial class ExtrasActionMenuView : ReactiveUserControl<ExtrasActionMenuViewModel>
{
    public ExtrasActionMenuView()
    {
        InitializeComponent();

        // Bindings made inside WhenActivated attach each time the control is activated and are
        // disposed on deactivation, so a reused view does not keep old subscriptions.
        this.WhenActivated((disposable =>
        {
            // The pad's event is looked up by its name string, so renaming DtmfKeyClick shows up
            // only at runtime; each click's args are cast to DtmfEventArgs and only the key is
            // passed as the command parameter.
            Observable.FromEventPattern(DtmfPad, "DtmfKeyClick").Select(x => x.EventArgs as DtmfEventArgs).Select(e => e.DtmfKey)
                .InvokeCommand(ViewModel, x => x.CommandPlayDtmf)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenChatSession, view => view.ButtonChat)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenQueueQueryDialog, view => view.ButtonQueueQuery)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandToggleRecording,
                    view => view.ButtonToggleRecording)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandSwitchPhone, view => view.ButtonCall2Go)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenCreateContactDialog, view => view.ButtonCreateContact)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandSendEmail, view => view.ButtonSendEmail)
                .DisposeWith(disposable);

            // ReactiveUI's WPF binding converts this bool to Visibility, so the expander shows
            // only when the primary participant can play DTMF.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel.CallGroupProxy.PrimaryCallParticipantProxy.IsPlayDtmfPossible,
                    view => view.ExpanderDtmf.Visibility)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.WebViewCallResponses,
                    view => view.ItemsControlWebViews.ItemsSource)
                .DisposeWith(disposable);

            // DataContext mirrors ViewModel so plain XAML bindings in this control resolve against
            // the same view model.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        }));
    }
}
