/*
 * Shows a queue query result: once the view activates, it binds the copy-all command to its button
 * and feeds the view model's number, date and items into the matching controls, disposing every
 * binding on deactivation.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using NLog;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.QueueQuery;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions.QueueQuery;

public partial class QueueQueryDialogView : ReactiveUserControl<QueueQueryDialogModel>
{
  public QueueQueryDialogView()
  {
    InitializeComponent();

    this.WhenActivated((disposable) =>
    {
      this.BindCommand(this.ViewModel, viewModel => viewModel.CommandCopyAll, view => view.ButtonCopyAll)
          .DisposeWith(disposable);

      this.OneWayBind(this.ViewModel, viewModel => viewModel.Number, view => view.TextBlockNumber.Text)
          .DisposeWith(disposable);

      // The date shows as a zero-padded day, the full month name in the current culture and
      // 24-hour time, e.g. "05. March 14:30".
      this.OneWayBind(this.ViewModel, viewModel => viewModel.Date, view => view.TextBlockDate.Text, date => date.ToString("dd. MMMM HH:mm"))
          .DisposeWith(disposable);

      this.OneWayBind(this.ViewModel, viewModel => viewModel.QueueQueryItems, view => view.ItemsControlQueueQueryItems.ItemsSource)
          .DisposeWith(disposable);
    });
  }
}
