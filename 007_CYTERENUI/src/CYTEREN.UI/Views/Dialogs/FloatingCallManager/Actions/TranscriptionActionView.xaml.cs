/*
 * Code-behind for the transcription action view; it only loads the XAML layout and adds no
 * code-side bindings or activation logic.
 */
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Transcription;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

/// <summary>
/// Interaction logic for TranscriptionActionView.xaml
/// </summary>
public partial class TranscriptionActionView : ReactiveUI.ReactiveUserControl<TranscriptionActionViewModel>
{
    public TranscriptionActionView()
    {
        InitializeComponent();
    }
}
