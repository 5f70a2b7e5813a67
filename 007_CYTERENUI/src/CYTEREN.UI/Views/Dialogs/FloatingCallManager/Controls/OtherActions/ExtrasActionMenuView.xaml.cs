/*
 * Connects the floating call manager's extras menu to its view model while the view is active. Pad
 * key clicks become DTMF commands, buttons run view-model commands, and view-model state drives
 * what is visible, the highlight colour, the text and the list contents. Every subscription is
 * tied to activation, so deactivation tears it all down.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.OtherActions
{
    public partial class ExtrasActionMenuView : ReactiveUserControl<ExtrasActionMenuViewModel>
    {
        public ExtrasActionMenuView()
        {
            // Must run before the bindings below, which reference the named XAML elements it
            // creates.
            InitializeComponent();

            // Everything registered with the disposable is disposed when the view deactivates, so
            // bindings do not outlive the view.
            this.WhenActivated(disposable =>
            {
                // The event is found by its name string; each click's key becomes the parameter of
                // CommandPlayDtmf, which only runs if it can execute.
                Observable.FromEventPattern(this.DtmfPad, "DtmfKeyClick")
                    .Select(x => x.EventArgs as CYTEREN.UI.Controls.DtmfEventArgs)
                    .Select(e => e.DtmfKey)
                    .InvokeCommand(ViewModel, x => x.CommandPlayDtmf)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.ToggleRecordingCommand, view => view.ButtonToggleRecording).DisposeWith(disposable);
                this.BindCommand(ViewModel, viewModel => viewModel.Call2GoCommand, view => view.ButtonCall2Go).DisposeWith(disposable);
                this.BindCommand(ViewModel, viewModel => viewModel.CreateContactCommand, view => view.ButtonCreateContact).DisposeWith(disposable);
                this.BindCommand(ViewModel, viewModel => viewModel.SendEmailCommand, view => view.ButtonSendEmail).DisposeWith(disposable);

                // The DTMF expander is shown only while the call participant allows DTMF; false
                // maps to a hidden state.
                this.OneWayBind(ViewModel, viewModel => viewModel.CallParticipantProxy.IsPlayDtmfPossible, view => view.ExpanderDtmf.Visibility,
                                            null, new BooleanToVisibilityTypeConverter())
                    .DisposeWith(disposable);
                                
                // The recording button turns Primary500 while the call is monitored and Base400
                // otherwise, with the brush looked up on each change.
                this.OneWayBind(ViewModel, viewModel => viewModel.CallParticipantProxy.IsMonitoringCall, view => view.ButtonToggleRecording.Background,
                                        (isMonitoringCall) =>
                                            isMonitoringCall ?     FindResource(CYTEREN.UI.Resources.ResourceKeys.Primary500) as Brush
                                                             : FindResource(CYTEREN.UI.Resources.ResourceKeys.Base400) as Brush)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.MonitoringDescription, view => view.TextBlockMonitoringDescription.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.WebViewCallResponses, view => view.ItemsControlWebViews.ItemsSource).DisposeWith(disposable);

                // Mirrors every ViewModel change into DataContext, so plain XAML bindings resolve
                // against the same view model.
                this.WhenAnyValue(x => x.ViewModel)
                            .BindTo(this, x => x.DataContext)
                            .DisposeWith(disposable);
            });
        }                
    }
}
