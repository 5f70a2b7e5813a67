/*
 * Connects the fax-sending dialog to its view model while the control is active. On activation it
 * focuses the search box, binds four buttons to view-model commands, two-way binds the search text
 * and cover-sheet fields, one-way binds the search results, and copies the view model into
 * DataContext. When the search box reports a finished selection, the first fax number of the
 * chosen entity replaces the typed text and the popup closes. Each subscription is tied to the
 * activation disposable, so it ends on deactivation.
 */
using ReactiveUI;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Widgets.FaxQueue.Dialogs;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;

namespace CYTEREN.UI.Views.Widgets.FaxQueue.Dialogs
{
    using Controls = CYTEREN.UI.Controls;

    /// <summary>
    /// Interaction logic for SendFaxView.xaml
    /// </summary>
    public partial class SendFaxView : ReactiveUserControl<SendFaxViewModel>
    {
        public SendFaxView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Focus is set on every activation, so the user can type a recipient straight
                // away.
                FocusManager.SetFocusedElement(this, CustomSearchTextBox);

                // Only lost focus, a click inside the popup or Enter count as a finished
                // selection; other causes are dropped. The event is found by its name string, so
                // renaming it on the control breaks this at runtime rather than at compile time.
                Observable.FromEventPattern(CustomSearchTextBox, "PostSelectionFinished")
                    .Where(x => x.EventArgs is Controls.PostSelectionFinishedArgs args &&
                                (args.EventCause == Controls.EventCause.LostFocus ||
                                 args.EventCause == Controls.EventCause.ClickInsidePopup ||
                                 args.EventCause == Controls.EventCause.KeyPressEnter))
                    .Select(x => ((x.Sender as Controls.CustomSearchTextBox)?.SelectedItem as EntityStatusFieldViewModel)
                                    ?.FaxNumbers
                                    .FirstOrDefault()
                                    ?.ResolvedNumber)
                    .Where(faxNumber => !string.IsNullOrEmpty(faxNumber))
                    .Subscribe(faxNumber =>
                    {
                        // Only a non-empty number reaches here: a selected item that is not an
                        // EntityStatusFieldViewModel, or one with no fax numbers, yields null and
                        // is filtered out. With numbers A and B, A is used.
                        CustomSearchTextBox.OverrideText(faxNumber);
                        CustomSearchTextBox.ClosePopup();
                    }).DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenFilePathDialog, view => view.ButtonOpenFilePathDialog)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.CommandRemoveFilePath, view => view.ButtonRemoveFilePath)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.CommandEnqueueFax, view => view.ButtonEnqueue)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
                    .DisposeWith(disposable);


                this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.CustomSearchTextBox.Text)
                   .DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.SearchResults, view => view.CustomSearchTextBox.ItemsSource)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, viewModel => viewModel.CreateCoverSheet, view => view.CheckBoxCreateCoverSheet.IsChecked)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, viewModel => viewModel.CoverSheetSubject, view => view.TextBoxCoverSheetSubject.Text)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, viewModel => viewModel.CoverSheetText, view => view.TextBoxCoverSheetText.Text)
                    .DisposeWith(disposable);

                // Keeping DataContext equal to ViewModel lets bindings declared in the XAML
                // resolve against the same view model as these code bindings.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);

            });
        }
    }
}
