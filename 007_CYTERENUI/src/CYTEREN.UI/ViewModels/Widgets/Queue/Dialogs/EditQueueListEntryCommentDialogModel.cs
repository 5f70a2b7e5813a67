/*
 * Dialog for adding or editing the comment on one call list entry. The title depends on whether an
 * initial comment was given. Submitting hands the current Comment to the journal service. The
 * clear command asks the service to clear the comment and closes the dialog. Each completed run of
 * the clear command is also forwarded into CloseCommand.
 */
using System;
using System.Reactive;
using ReactiveUI;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.Services.Dialogs.Models;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Queue.Dialogs;

public class EditQueueListEntryCommentDialogModel : DialogViewModel
{
    private readonly IOneHubJournalService _oneHubJournalService;
    public override DialogType DialogType => DialogType.Close;
    public override DialogProperties? DialogProperties { get; }
    /// <summary>
    /// Bound for editing; its value at submit time is what is sent, and it may be null.
    /// </summary>
    public string? Comment { get; set; }
    public bool IsEdit { get; }
    public ReactiveCommand<Unit, Unit> ClearCommentCommand { get; }
    
    private bool _disposed;
    private readonly IDisposable _clearCommentCloseSubscribe;
    private readonly string _callListEntryId;

    public EditQueueListEntryCommentDialogModel(string callListEntryId, string? comment, IOneHubJournalService? oneHubJournalService = null)
    {
        _callListEntryId = callListEntryId;
        _oneHubJournalService = oneHubJournalService ?? Locator.Current.GetService<IOneHubJournalService>()!;
        Comment = comment;
        // Null or empty input counts as adding, so the title reads add rather than edit.
        IsEdit = !string.IsNullOrEmpty(comment);
        DialogProperties = new DialogProperties
        {
            Title = IsEdit ? LocalizationResource.EditCallListEntryCommentEdit : LocalizationResource.EditCallListEntryCommentAdd,
            Width = 620,
            Height = 391
        };
        ClearCommentCommand = ReactiveCommand.Create(ClearComment);
        // Each completed execution of ClearCommentCommand invokes CloseCommand; the subscription
        // is kept so it can be disposed with the dialog.
        _clearCommentCloseSubscribe = ClearCommentCommand.InvokeCommand(CloseCommand);
    }
    
    private void ClearComment()
    {
        // The service call is started and not awaited before the dialog is closed with a true
        // result.
        _oneHubJournalService.ClearJournalEntryCommentAsync(_callListEntryId);
        CloseDialog(true);
    }
    
    protected override bool SubmitEx()
    {
        // The service call is started and not awaited; the dialog result is left to the base
        // implementation.
        _oneHubJournalService.EditJournalEntryCommentAsync(_callListEntryId, Comment);
        return base.SubmitEx();
    }

    #region IDisposable

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Clean-up MANAGED resources in case of real Dispose request

                _clearCommentCloseSubscribe?.Dispose();
                // The forwarding subscription is disposed before the command it listens to.
                ClearCommentCommand?.Dispose();
            }

            _disposed = true;
        }
        
        base.Dispose(disposing);
    }

    #endregion
}
