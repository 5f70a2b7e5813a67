/*
 * Connects the audio player's controls to its view model through ReactiveUI, setting up every
 * binding only while the view is active and disposing all of them on deactivation. Pressing the
 * slider pauses playback, and releasing it seeks to the slider's value. The play and pause buttons
 * run their commands. The loading text, slider position and range, remaining-time text and button
 * visibility follow view model state.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using CYTEREN.UI.Helper.Converters.TypeConverters;
using CYTEREN.UI.ViewModels.Controls;

namespace CYTEREN.UI.Views.Controls;

/// <summary>
///     Interaction logic for AudioPlayerView.xaml
/// </summary>
public partial class AudioPlayerView
{
    public AudioPlayerView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // Pausing on press, before any drag, lets the user pick a position without playback
            // moving on.
            SliderPlayer.Events().PreviewMouseDown
                        .Select(_ => Unit.Default)
                        .InvokeCommand(ViewModel, x => x.CommandPause)
                        .DisposeWith(disposable);
            // The release event's source is cast to Slider, so the value sent is the position
            // where the user let go, passed as the new playback time.
            SliderPlayer.Events().PreviewMouseUp
                        .Select(e => ((Slider)e.Source).Value)
                        .InvokeCommand(ViewModel, x => x.CommandChangeVoiceTimePosition)
                        .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandPlay, view => view.ButtonPlayVoice)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CommandPause, view => view.ButtonPauseVoice)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.IsLoadingAudioFile,
                            view => view.TextBlockIsLoading.Visibility,
                            vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            // CurrentTime sets the slider value one way only, so dragging changes the view model
            // through the release handler alone.
            this.OneWayBind(ViewModel, viewModel => viewModel.CurrentTime, view => view.SliderPlayer.Value)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.TotalTime, view => view.SliderPlayer.Maximum)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.RemainingTime,
                            view => view.TextBlockRemainingTime.Text,
                            vmToViewConverterOverride: new TimeSpanTypeConverter())
                .DisposeWith(disposable);

            // IsPlaying drives both buttons; this binding passes BooleanToVisibilityHint.Inverse
            // to the converter, while the pause button's binding passes no hint.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsPlaying,
                         view => view.ButtonPlayVoice.Visibility, BooleanToVisibilityHint.Inverse,
                         new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.IsPlaying,
                            view => view.ButtonPauseVoice.Visibility,
                            vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

        });
    }
}
