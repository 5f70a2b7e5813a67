/*
 * Backs the dialog that adds, edits or clears the comment on one call list entry. The comment
 * passed in decides the mode and title, and the view binds Comment directly. Submitting sends the
 * current Comment to the journal service and sets DialogResult to Primary. The clear command asks
 * the service to clear the comment and then fires the base close command. Closing or cancelling
 * only sets DialogResult to Close, so callers can tell a saved edit from a dismissal.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.ViewModels.Dialogs.Base;

namespace CYTEREN.UI.ViewModels.Widgets.CallList.Dialogs;

public class EditCallListEntryCommentViewModel : DialogViewModel
{
    #region Constructors

    public EditCallListEntryCommentViewModel(string callListEntryId, string comment,
        IOneHubJournalService oneHubJournalService = null)
    {
        _callListEntryId = callListEntryId;
        _oneHubJournalService = oneHubJournalService ?? Locator.Current.GetService<IOneHubJournalService>();
        Comment = comment;
        // Null and empty both count as "no comment yet", so the dialog opens in add mode with the
        // add title, and IsEdit stays fixed for the dialog's lifetime.
        IsEdit = !string.IsNullOrEmpty(comment);
        Title = IsEdit
            ? LocalizationResource.EditCallListEntryCommentEdit
            : LocalizationResource.EditCallListEntryCommentAdd;

        ClearCommentCommand = ReactiveCommand.Create(ClearComment);

        // Each completed clear is piped into the base CloseCommand, so clearing also closes the
        // dialog. The subscription is kept so Dispose can end it before the command itself is
        // disposed.
        _clearCommentCloseSubscribe = ClearCommentCommand.InvokeCommand(CloseCommand);
    }

    #endregion

    #region Public Properties

    public string Comment { get; set; }

    public string Title { get; }

    public bool IsEdit { get; }

    public ReactiveCommand<Unit, Unit> ClearCommentCommand { get; }

    /// <summary>
    /// Stays null until the dialog closes. It is then Primary after a submit and Close after a
    /// close or cancel.
    /// </summary>
    [Reactive] public DialogResult? DialogResult { get; private set; }

    #endregion

    #region Private Methods

    private void ClearComment()
    {
        _oneHubJournalService.ClearJournalEntryCommentAsync(_callListEntryId);
    }

    protected override bool CloseEx()
    {
        DialogResult = Models.Dialogs.DialogResult.Close;

        return base.CloseEx();
    }

    protected override bool CancelEx()
    {
        DialogResult = Models.Dialogs.DialogResult.Close;

        return base.CancelEx();
    }

    protected override bool SubmitEx()
    {
        // The service call is started but not awaited, so the result is set and the dialog closes
        // without waiting for the journal update.
        _oneHubJournalService.EditJournalEntryCommentAsync(_callListEntryId, Comment);
        DialogResult = Models.Dialogs.DialogResult.Primary;

        return base.SubmitEx();
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// The guard makes repeated calls harmless. The base class is still told to dispose on every
    /// call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _clearCommentCloseSubscribe?.Dispose();
                ClearCommentCommand?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }

    #endregion

    #region Private Fields

    private readonly IOneHubJournalService _oneHubJournalService;
    private bool _disposed;
    private readonly IDisposable _clearCommentCloseSubscribe;
    private readonly string _callListEntryId;

    #endregion
}
