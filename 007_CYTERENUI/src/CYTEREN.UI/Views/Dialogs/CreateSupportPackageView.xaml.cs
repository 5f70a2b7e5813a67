/*
 * Connects the support-package dialog to its view model while the view is active, and disposes
 * every binding together on deactivation. The submit and cancel buttons run the view model's
 * commands. The submit button shows a loading state while IsCreating is true. The case ID, the
 * comment and the include-audio checkbox are bound two-way. The checkbox's visibility follows
 * TraceLocalAudioEnabled.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace CYTEREN.UI.Views.Dialogs;

public partial class CreateSupportPackageView
{
   #region Constructors

   public CreateSupportPackageView()
      : base()
   {
      this.InitializeComponent();
      this.WhenActivated(
         (CompositeDisposable disposable) =>
         {
            this
               .BindCommand(this.ViewModel, viewModel => viewModel.SubmitAsyncCommand, view => view.ButtonSubmit)
               .DisposeWith(disposable);
            this
               .BindCommand(this.ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
               .DisposeWith(disposable);
            this
               .OneWayBind(
                  this.ViewModel,
                  viewModel => viewModel.IsCreating,
                  view => view.ButtonSubmit.IsLoading)
               .DisposeWith(disposable);
            // A bool is bound to Visibility here, so this depends on ReactiveUI's
            // boolean-to-Visibility conversion: false hides the checkbox.
            this
               .OneWayBind(
                  this.ViewModel,
                  viewModel => viewModel.TraceLocalAudioEnabled,
                  view => view.CheckBoxIncludeAudioFiles.Visibility)
               .DisposeWith(disposable);
            this
               .Bind(this.ViewModel, viewModel => viewModel.CaseId, view => view.TextBoxCaseId.Text)
               .DisposeWith(disposable);
            this
               .Bind(this.ViewModel, viewModel => viewModel.Comment, view => view.RichTextBoxComment.Text)
               .DisposeWith(disposable);
            // IsChecked is a nullable bool, so this two-way binding converts between it and the
            // view model's property.
            this
               .Bind(this.ViewModel, viewModel => viewModel.IncludeAudioFiles, view => view.CheckBoxIncludeAudioFiles.IsChecked)
               .DisposeWith(disposable);
         });
   }

   #endregion
}
