/*
 * Holds the data for a dialog that lists one call's bot output as key/value pairs, together with
 * the called number and a timestamp. It has commands to copy a single value or the whole set to
 * the clipboard. DialogProperties builds a new object with the title and a fixed 950 by 500 size
 * on every read. Dispose releases both commands once and then calls the base class.
 */
using System.Reactive;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.QueueQuery;

public class QueueQueryDialogModel : DialogViewModel
{
    private bool _disposed;
    
    /// <inheritdoc />
    public override DialogType DialogType => DialogType.OverlappedClose;

    /// <inheritdoc />
    public override DialogProperties? DialogProperties => new DialogProperties
    {
        Title = LocalizationResource.QueueQueryTitle,
        Width = 950,
        Height = 500
    };

    /// <summary>
    /// Called phone number
    /// </summary>
    public string Number { get; set; }

    /// <summary>
    /// Date of the latest <see cref="QueueQueryItems"/> update
    /// </summary>
    public DateTime Date { get; set; }
    
    /// <summary>
    /// Queue Query items
    /// </summary>
    public Dictionary<string, string> QueueQueryItems { get; set; }

    /// <summary>
    /// Command to copy a value
    /// </summary>
    public ReactiveCommand<string, Unit> CommandCopyValue { get; set; }

    /// <summary>
    /// Command to copy all
    /// </summary>
    public ReactiveCommand<Unit, Unit> CommandCopyAll { get; set; }

    /// <summary>
    /// The dictionary is stored by reference, so any later changes its owner makes to it also
    /// appear in QueueQueryItems.
    /// </summary>
    public QueueQueryDialogModel(string number, DateTime date, Dictionary<string, string> botOutput)
    {
        Number = number;
        Date = date;
        QueueQueryItems = botOutput;
        // The value to copy arrives as the command parameter, so the view passes in the value of
        // the row being copied.
        CommandCopyValue = ReactiveCommand.Create<string>(value => ClipboardUtils.PutClipboardText(value));
        // Formats the constructor's dictionary with ToReadableString when the command runs, so it
        // copies the entries present at that moment.
        CommandCopyAll = ReactiveCommand.Create<Unit>(_ => ClipboardUtils.PutClipboardText(botOutput.ToReadableString()));
    }

    protected override void Dispose(bool disposing)
    {
        // The flag keeps a second Dispose from disposing the commands again; base.Dispose still
        // runs on every call.
        if (!_disposed)
        {
            if (disposing)
            {
                CommandCopyValue?.Dispose();
                CommandCopyAll?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
