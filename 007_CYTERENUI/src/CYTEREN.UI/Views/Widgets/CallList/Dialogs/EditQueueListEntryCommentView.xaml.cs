/*
 * Binds the comment editor dialog. The clear, save and cancel buttons run commands, the comment
 * text is bound both ways, and a counter shows the current length against the box's maximum.
 */
using System.Reactive.Disposables;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Widgets.Queue.Dialogs;

namespace CYTEREN.UI.Views.Widgets.CallList.Dialogs;

public partial class EditQueueListEntryCommentView : ReactiveUserControl<EditQueueListEntryCommentDialogModel>
{
    public EditQueueListEntryCommentView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // Focus goes to the comment box on every activation, so typing starts there.
            FocusManager.SetFocusedElement(this, TextBoxComment);

            this.BindCommand(ViewModel, viewModel => viewModel.ClearCommentCommand, view => view.ButtonClearComment).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.SubmitCommand, view => view.ButtonSave).DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel).DisposeWith(disposable);

            // The clear button's visibility follows IsEdit.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsEdit, view => view.ButtonClearComment.Visibility).DisposeWith(disposable);
            this.Bind(ViewModel, viewModel => viewModel.Comment, view => view.TextBoxComment.Text).DisposeWith(disposable);
            // The counter is recomputed on every change of the text or the maximum length. With 12
            // characters and a limit of 200, the localized format gets 12 and "200".
            this
                .WhenAnyValue(
                    x => x.TextBoxComment.Text,
                    x => x.TextBoxComment.MaxLength,
                    (comment, maxLength) => string.Format(LocalizationResource.EditCallListEntryCommentLength, comment.Length, maxLength.ToString()))
                .BindTo(this, x => x.TextBlockCommentLength.Text)
                .DisposeWith(disposable);
        });
    }
}
