using System;
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Dialogs.Base;

namespace CYTEREN.UI.ViewModels.Widgets.CallList.Dialogs;

public class EditCallListEntryCommentViewModel : DialogViewModel
{
    #region Constructors

    public EditCallListEntryCommentViewModel(string callListEntryId, string comment,
        IUciCallListService uciCallListService = null)
    {
        _callListEntryId = callListEntryId;
        _uciCallListService = uciCallListService ?? Locator.Current.GetService<IUciCallListService>();
        Comment = comment;
        IsEdit = !string.IsNullOrEmpty(comment);
        Title = IsEdit
            ? LocalizationResource.EditCallListEntryCommentEdit
            : LocalizationResource.EditCallListEntryCommentAdd;

        ClearCommentCommand = ReactiveCommand.Create(ClearComment);

        _clearCommentCloseSubscribe = ClearCommentCommand.InvokeCommand(CloseCommand);
    }

    #endregion

    #region Public Properties

    public string Comment { get; set; }

    public string Title { get; }

    public bool IsEdit { get; }

    public ReactiveCommand<Unit, Unit> ClearCommentCommand { get; }

    #endregion

    #region Private Methods

    private void ClearComment()
    {
        _uciCallListService.ClearCommentAsync(_callListEntryId);
    }

    protected override bool SubmitEx()
    {
        _uciCallListService.EditCommentAsync(_callListEntryId, Comment);

        return base.SubmitEx();
    }

    #endregion

    #region Protected Methods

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

    private readonly IUciCallListService _uciCallListService;
    private bool _disposed;
    private readonly IDisposable _clearCommentCloseSubscribe;
    private readonly string _callListEntryId;

    #endregion
}
