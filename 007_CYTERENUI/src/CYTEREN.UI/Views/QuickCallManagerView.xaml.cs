/*
 * Shows the active call's controls and gives the view model a function that returns the control's
 * top-left screen position in device-independent units. On activation it wires everything up: call
 * visibility follows IsCallActive, a two-way toggle drives the floating manager, buttons run the
 * mute and hang-up commands, and DataContext follows ViewModel. Every subscription is disposed on
 * deactivation.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using NLog;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using CYTEREN.UI.ViewModels;
using CYTEREN.Utils;
using Splat;

namespace CYTEREN.UI.Views
{
    /// <summary>
    ///     Interaction logic for QuickCallManagerView.xaml
    /// </summary>
    public partial class QuickCallManagerView : ReactiveUserControl<QuickCallManagerViewModel>, IEnableLogger
    {
        public QuickCallManagerView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // The window is looked up once per activation, so if it is null here the position
                // function returns (0,0) on every call.
                var window = Window.GetWindow(this);

                // Get the positon of the view.
                this.Events().LayoutUpdated
                    .Take(1)
                    .Select(_ => (Func<System.Windows.Point>)(() =>
                    {
                        // The position function is sent once, after the first layout pass, but it
                        // computes a fresh position each time it is invoked. PointToScreen needs a
                        // PresentationSource, so the function checks for one first.
                        var source = PresentationSource.FromVisual(this);
                        if (window == null || source == null)
                        {
                            return new Point(0, 0);
                        }

                        var point = this.PointToScreen(new Point(0, 0));
                        if (source.CompositionTarget == null)
                        {
                            // Without a composition target the point stays in device pixels.
                            return point;
                        }

                        // This converts device pixels to device-independent units. For example, at
                        // 150% scaling the screen point (300,150) becomes (200,100).
                        var transformFromDevice = source.CompositionTarget.TransformFromDevice;
                        return transformFromDevice.Transform(point);
                    }))
                    .BindTo(this,
                        x => x.ViewModel.CalculatePosition)
                    .DisposeWith(disposable);

                // Hides the view if no call is active, otherwise shows it.
                this.OneWayBind(ViewModel,
                                viewModel => viewModel.IsCallActive,
                                view => view.StackPanelCall.Visibility,
                                isCallActive => isCallActive ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);

                // Bind the visibility of the floating manager view.
                this.Bind(
                        ViewModel,
                        viewModel => viewModel.IsFloatingCallManagerVisible,
                        view => view.ToggleButtonShowCalls.IsChecked)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.CommandToggleMuteMicrophone, view => view.ButtonMicrophone)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.CommandHangupCall, view => view.ButtonHangup)
                    .DisposeWith(disposable);

                // This lets plain XAML bindings in the view resolve against the current view
                // model.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this,
                        x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
