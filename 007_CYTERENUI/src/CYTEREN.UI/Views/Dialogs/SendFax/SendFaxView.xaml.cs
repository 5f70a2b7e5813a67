/*
 * Sets up a ReactiveUI fax-sending dialog by binding its controls to SendFaxViewModel, with every
 * subscription created on activation and disposed on deactivation. The user picks an entry in
 * CustomSearchTextBox, and the first fax number of the selected entity replaces the typed text.
 * ShowSendScreen switches the window from the search grid to the send panel, which shows the
 * duration, a state message and the target number. Closing the window sets IsClosing and then runs
 * the view model's CleanUpCommand.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ReactiveUI;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Helper.Converters.TypeConverters;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Dialogs.SendFax;
using CYTEREN.UI.Views.Dialogs.Base;

namespace CYTEREN.UI.Views.Dialogs.SendFax
{
    public partial class SendFaxView : ReactiveWindow<SendFaxViewModel>, IWindow
    {
        /// <summary>
        /// Set to true as soon as the Closing event fires, before CleanUpCommand runs; no shown
        /// code resets it.
        /// </summary>
        public bool IsClosing { get; private set; }

        public Lazy<System.Windows.Interop.WindowInteropHelper> InteropHelper { get; }

        public SendFaxView()
        {
            // The helper is built at once and handed to the Lazy, so its creation is not deferred.
            InteropHelper = new Lazy<System.Windows.Interop.WindowInteropHelper>(new System.Windows.Interop.WindowInteropHelper(this));
            InitializeComponent();
            // Each subscription below is added to the activation's disposable so it ends when the
            // window deactivates.
            this.WhenActivated(disposable =>
            {
                // clean up when the window is closing
                this.Events().Closing
                    .Select(_ => System.Reactive.Unit.Default)
                    .Do(_ => IsClosing = true)
                    .InvokeCommand(this, x => x.ViewModel!.CleanUpCommand)
                    .DisposeWith(disposable);

                // Only Select and SelectAfterEdit causes pass. The selected item must be an
                // EntityStatusFieldViewModel with a non-empty first fax number, or nothing
                // happens. For example, an entity with numbers A and B puts A into the box.
                Observable.FromEventPattern(CustomSearchTextBox, "PostSelectionFinished")
                .Where(x => x.EventArgs is PostSelectionFinishedArgs { EventCause: EventCause.Select or EventCause.SelectAfterEdit })
                .Select(x => (x.Sender as CustomSearchTextBox)?.SelectedItem as ViewModels.Controls.EntityStatusFieldViewModel)
                .Select(x => x?.FaxNumbers.FirstOrDefault()?.Number) // get first fax number
                .Where(faxNumber => !string.IsNullOrEmpty(faxNumber))
                .Subscribe(faxNumber =>
                {
                    CustomSearchTextBox.OverrideText(faxNumber);
                })
                .DisposeWith(disposable);

                // bind the buttons
                this.BindCommand(ViewModel, viewModel => viewModel.SendCommand, view => view.ButtonSend)
                    .DisposeWith(disposable);

                // bind the labels
                this.OneWayBind(ViewModel, viewModel => viewModel.Duration, view => view.TextBlockDuration.Text,
                    null, new TimeSpanTypeConverter())
                    .DisposeWith(disposable);
                // Pending and Proceeding share one message, and any state other than the three
                // listed clears the text.
                this.OneWayBind(ViewModel, viewModel => viewModel.FaxState, view => view.TextBlockInfo.Text, state =>
                    {
                        return state switch
                        {
                            UciFaxState.Pending or UciFaxState.Proceeding => LocalizationResource.SendFaxStateProceeding,
                            UciFaxState.FinalDocumentTransfer => LocalizationResource.SendFaxStateSending,
                            _ => string.Empty,
                        };
                    })
                    .DisposeWith(disposable);
                // The number is inserted into the localized SendFaxTo pattern with string.Format.
                this.OneWayBind(ViewModel, viewModel => viewModel.SentFax.FaxNumber, view => view.TextBlockFaxNumber.Text,
                    faxNumber => string.Format(LocalizationResource.SendFaxTo, faxNumber))
                    .DisposeWith(disposable);

                // bind the search fax control
                this.OneWayBind(ViewModel, viewModel => viewModel.ShowSendScreen, view => view.StackPanelSendFax.Visibility,
                    showSendScreen => showSendScreen ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);
                // This is the inverse of the binding above, so only one of the send panel and the
                // search grid is visible at a time.
                this.OneWayBind(ViewModel, viewModel => viewModel.ShowSendScreen, view => view.GridSearchFaxNumber.Visibility,
                    showSendScreen => showSendScreen ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposable);
                // This binding is two-way: typing updates SearchTerm, and changes to SearchTerm
                // replace the box's text.
                this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.CustomSearchTextBox.Text)
                    .DisposeWith(disposable);

                // in order to get the ViewModel as DataContext working
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
