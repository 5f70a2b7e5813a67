/*
 * Shows a modal-style dialog for editing a call list entry's comment and keeps it in sync with its
 * view model while the window is activated. The constructor binds the buttons to the view model's
 * clear, submit and cancel commands, binds the title and the comment text, and shows a live
 * character count. The window closes once the view model's DialogResult becomes non-null, and only
 * the Primary result counts as accepted. All bindings are tied to the activation scope, so they
 * are disposed when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Interop;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.CallList.Dialogs;
using CYTEREN.UI.Views.Dialogs.Base;

namespace CYTEREN.UI.Views.Widgets.CallList.Dialogs;

/// <summary>
/// Edit call list entry comment dialog view class.
/// </summary>
public partial class EditCallListEntryCommentView : IDialogView
{
    #region Properties

    #region Public

    /// <summary>
    /// Gives access to the native interop helper for this window, built over this instance in the
    /// constructor.
    /// </summary>
    public Lazy<WindowInteropHelper> InteropHelper { get; }

    #endregion

    #endregion

    #region Constructor

    public EditCallListEntryCommentView()
    {
        // Created before InitializeComponent so the property is set even if component setup
        // triggers code that reads it.
        InteropHelper = new Lazy<WindowInteropHelper>(new WindowInteropHelper(this));

        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // Null results are filtered out, so the initial unset state never closes the window;
            // the first real result closes it.
            ViewModel!.WhenAnyValue(x => x.DialogResult)
                .WhereNotNull()
                .Subscribe(CompareAndCloseWindow)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.ClearCommentCommand, view => view.ButtonClearComment)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.SubmitCommand, view => view.ButtonSave)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.Title,
                    view => view.Title)
                .DisposeWith(disposable);
            
            // ReactiveUI's boolean-to-Visibility conversion means the clear button is visible only
            // when IsEdit is true.
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.IsEdit,
                    view => view.ButtonClearComment.Visibility)
                .DisposeWith(disposable);

            // Two-way binding: typing updates Comment, and clearing Comment in the view model
            // empties the text box.
            this.Bind(
                    ViewModel,
                    viewModel => viewModel.Comment,
                    view => view.TextBoxComment.Text)
                .DisposeWith(disposable);

            // Recomputes whenever the text or its limit changes; for "Hi" with MaxLength 200 the
            // format receives 2 and "200".
            this.WhenAnyValue(
                    x => x.TextBoxComment.Text,
                    x => x.TextBoxComment.MaxLength,
                    (comment, maxLength) => string.Format(LocalizationResource.EditCallListEntryCommentLength, comment.Length, maxLength.ToString())
                )
                .BindTo(this, x => x.TextBlockCommentLength.Text)
                .DisposeWith(disposable);
        });
    }

    #endregion

    #region Methods

    #region Helper

    private void CompareAndCloseWindow(DialogResult? dialogResult)
    {
        // Any result other than Primary, such as a cancel, sets the window's DialogResult to
        // false.
        DialogResult = dialogResult == Models.Dialogs.DialogResult.Primary;

        Close();
    }

    #endregion

    #endregion
}
