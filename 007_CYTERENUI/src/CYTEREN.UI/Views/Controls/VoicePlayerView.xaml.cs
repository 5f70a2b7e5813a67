/*
 * Connects the voice player's slider, buttons and text blocks to the view model each time the
 * control is activated. Pressing on the slider pauses playback, and releasing it sends the
 * slider's value as the new play position. The view model's times, loading flag and playing state
 * flow one way into the controls. Every subscription is tied to the activation's disposable, so
 * all of them end when the control deactivates.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.Helper.Converters.TypeConverters;

namespace CYTEREN.UI.Views.Controls;

public partial class VoicePlayerView : ReactiveUI.ReactiveUserControl<VoicePlayerViewModel>
{
    public VoicePlayerView()
    {
        // Must run before WhenActivated, because the bindings refer to named controls that XAML
        // loading creates.
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // slider play voice position
            this.SliderPlayer.Events().PreviewMouseDown.Select(_ => Unit.Default).InvokeCommand(this.ViewModel, x => x.CommandPauseVoice).DisposeWith(disposable);
            // Releasing the mouse passes the thumb's Value, on the same scale as Maximum (bound to
            // TotalTime). For example, dropping at 30 of 120 requests position 30.
            this.SliderPlayer.Events().PreviewMouseUp.Select(e => ((Slider)e.Source).Value).InvokeCommand(this.ViewModel, x => x.CommandChangeVoiceTimePosition).DisposeWith(disposable);

            // play button
            this.BindCommand(this.ViewModel, viewModel => viewModel.CommandPlayVoice, view => view.ButtonPlayVoice).DisposeWith(disposable);

            // pause button
            this.BindCommand(this.ViewModel, viewModel => viewModel.CommandPauseVoice, view => view.ButtonPauseVoice).DisposeWith(disposable);

            // isLoading
            this.OneWayBind(this.ViewModel, viewModel => viewModel.IsLoadingVoicemail, view => view.TextBlockIsLoading.Visibility, new BooleanToVisibilityTypeConverter()).DisposeWith(disposable);

            // bind times            
            this.OneWayBind(this.ViewModel, viewModel => viewModel.CurrentTime, view => view.SliderPlayer.Value).DisposeWith(disposable);
            this.OneWayBind(this.ViewModel, viewModel => viewModel.TotalTime, view => view.SliderPlayer.Maximum).DisposeWith(disposable);
            this.OneWayBind(this.ViewModel, viewModel => viewModel.RemainingTime, view => view.TextBlockRemainingTime.Text,new TimeSpanTypeConverter()).DisposeWith(disposable);

            // bind visibility of play and pause buttons
            this.OneWayBind(this.ViewModel, viewModel => viewModel.IsPlaying, view => view.ButtonPlayVoice.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter()).DisposeWith(disposable);
            // Without the Inverse hint, the pause button shows only while IsPlaying is true, so
            // exactly one of the two buttons is visible.
            this.OneWayBind(this.ViewModel, viewModel => viewModel.IsPlaying, view => view.ButtonPauseVoice.Visibility, new BooleanToVisibilityTypeConverter()).DisposeWith(disposable);
        });
    }
}
