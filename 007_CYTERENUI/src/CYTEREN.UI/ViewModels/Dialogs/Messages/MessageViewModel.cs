/*
 * General message dialog model at a fixed 650 width with automatic height, exposing settable
 * header, body, button captions and button visibility.
 */
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;

namespace CYTEREN.UI.ViewModels.Dialogs.Messages;

public class MessageViewModel : DialogViewModel
{
    public override DialogType DialogType => DialogType.Close;
    public override DialogProperties? DialogProperties => new()
    {
        Width = 650,
        AutoHeight = true
    };

    public string Header { get; set; }
    public string Text { get; set; }
    public string SubmitText { get; set; }
    public string CancelText { get; set; }
    public bool ShowSubmitButton { get; set; }
    public bool ShowCancelButton { get; set; }

    /// <summary>
    /// Both buttons start visible with localized submit and cancel captions, so callers only set
    /// what differs; Header and Text stay null unless assigned.
    /// </summary>
    public MessageViewModel()
    {
        SubmitText = LocalizationResource.ButtonSubmit;
        CancelText = LocalizationResource.CommonCancel;
        ShowSubmitButton = true;
        ShowCancelButton = true;
    }
}
