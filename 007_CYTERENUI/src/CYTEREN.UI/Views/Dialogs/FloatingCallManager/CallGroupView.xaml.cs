/*
 * Wires a WPF call-group view to its ReactiveUI view model while the view is active. Every
 * subscription and binding is created inside WhenActivated and disposed with it, so they all end
 * when the view deactivates. Picking an action in the action list either runs it at once and
 * clears the selection, if it is an immediate action, or leaves it selected through the two-way
 * SelectedItem binding. The other bindings are one-way and turn view-model values into image
 * sources, text, item sources and visibility.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Helper.Converters.TypeConverters;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Transcription;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager
{
    public partial class CallGroupView
    {
        public CallGroupView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                ListBoxCallGroupActions.Events().SelectionChanged.Subscribe(
                    (e) =>
                    {
                        // This runs on every selection change, before the immediate-action check.
                        e.DeselectLastItems();

                        // Actions that are not immediate, and a null selection, return here, so
                        // such actions stay selected.
                        if (ViewModel.SelectedCallActionViewModel is not IImmediateAction immediateAction)
                        {
                            return;
                        }

                        CommandUtils.ExecuteSafe(immediateAction.Command);
                        // Through the two-way binding below, this clears the list's SelectedItem,
                        // which raises SelectionChanged again. That second pass finds null, fails
                        // the pattern check and returns, so the command runs only once.
                        ViewModel.SelectedCallActionViewModel = null;
                    }).DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.CallDirectionImage,
                    view => view.ImageCallDirectionImage.Source)
                    .DisposeWith(disposable);

                // The transcription panel is collapsed whenever there is no transcription session
                // proxy.
                this.OneWayBind(ViewModel, viewModel => viewModel.TranscriptionSessionProxy,
                    view => view.StackPanelTranscription.Visibility,
                    transcriptionSession => transcriptionSession == null ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposable);

                // A duration of exactly TimeSpan.Zero collapses the duration text, so the
                // formatted value below shows only once it is nonzero.
                this.OneWayBind(ViewModel, viewModel => viewModel.CallDuration,
                    view => view.TextBlockCallDuration.Visibility,
                    callDuration => callDuration == TimeSpan.Zero ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.CallDuration,
                    view => view.TextBlockCallDuration.Text,
                    vmToViewConverterOverride: new TimeSpanTypeConverter()
                )
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.CallParticipantViewModels,
                    view => view.ItemsControlParticipants.ItemsSource)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.VisibleCallActionViewModels,
                    view => view.ListBoxCallGroupActions.ItemsSource)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.CallConferenceParticipantViewModels,
                    view => view.ItemsControlConferenceParticipants.ItemsSource)
                    .DisposeWith(disposable);

                // Hidden rather than Collapsed, so the camera border keeps its layout space while
                // there is no image.
                this.OneWayBind(ViewModel, viewModel => viewModel.DoorLineCamImage,
                    view => view.BorderDoorLineCam.Visibility,
                    doorCameraImage => doorCameraImage == null ? Visibility.Hidden : Visibility.Visible)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.DoorLineCamImage,
                    view => view.ImageDoorLineCam.Source)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.SelectedActionMenuViewModel,
                    view => view.ContentControlActionMenu.ViewModel)
                    .DisposeWith(disposable);

                // This is the only two-way binding, and the selection handler above depends on it
                // to read and clear the list's selection.
                this.Bind(ViewModel,
                    vm => vm.SelectedCallActionViewModel,
                    view => view.ListBoxCallGroupActions.SelectedItem)
                    .DisposeWith(disposable);

                // WPF Generated bindings
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
