/*
 * Code-behind for the conference action menu, wiring its controls to the view model while the view
 * is active. Pressing Enter in the search box starts a consultation call, five buttons run the
 * conference commands, the status fields list follows the view model one way, and the search text
 * is bound both ways to SearchTerm. Every binding is registered with the activation disposable, so
 * all of them are removed when the view deactivates and set up again on the next activation.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Conference;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

public partial class ConferenceActionMenuView : ReactiveUserControl<ConferenceActionMenuViewModel>
{
  public ConferenceActionMenuView()
  {
    InitializeComponent();

    this.WhenActivated(disposable => {
      // Only Enter key releases count; each is mapped to Unit so it can serve as the command
      // parameter, and InvokeCommand runs the command only while it can execute.
      TextBoxSearch.Events().KeyUp.Where(x => x.Key == System.Windows.Input.Key.Enter)
        .Select(_ => System.Reactive.Unit.Default).InvokeCommand(this, x => x.ViewModel.CommandConsultationCall)
        .DisposeWith(disposable);
      this.BindCommand(ViewModel, viewModel => viewModel.CommandStartConferenceWithParkedCalls, view => view.ButtonStartConferenceWithParkedCalls)
        .DisposeWith(disposable);
      this.BindCommand(ViewModel, viewModel => viewModel.CommandStartConference, view => view.ButtonStartConference)
        .DisposeWith(disposable);
      this.BindCommand(ViewModel, viewModel => viewModel.CommandAddToConference, view => view.ButtonAddToConference)
        .DisposeWith(disposable);
      this.BindCommand(ViewModel, viewModel => viewModel.CommandJoinConference, view => view.ButtonJoinConference)
        .DisposeWith(disposable);
      this.BindCommand(ViewModel, viewModel => viewModel.CommandLeaveConference, view => view.ButtonLeaveConference)
        .DisposeWith(disposable);
      this.OneWayBind(ViewModel,
        viewModel => viewModel.StatusFieldViewModels,
        view => view.ItemsControlStatusFields.ItemsSource)
        .DisposeWith(disposable);
      this.Bind(ViewModel,
        viewModel => viewModel.SearchTerm,
        view => view.TextBoxSearch.Text)
        .DisposeWith(disposable);
      // Copies the view model into DataContext so that bindings declared in the XAML resolve
      // against the same view model as these code bindings.
      this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext)
        .DisposeWith(disposable);
    });
  }
}
