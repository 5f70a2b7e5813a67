/*
 * Code-behind for the floating call manager window; while the window is active it shows the view
 * model's call groups in its items control, and IEnableLogger makes ReactiveUI logging available
 * to it.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager;

public partial class FloatingCallManagerView : ReactiveWindow<ViewModels.Dialogs.FloatingCallManager.FloatingCallManagerViewModel>, IEnableLogger
{
  public FloatingCallManagerView()
  {
    InitializeComponent();

    this.WhenActivated(disposable => {
      this.OneWayBind(ViewModel,
        viewModel => viewModel.CallGroups,
        view => view.ItemsControlCalls.ItemsSource)
        .DisposeWith(disposable);
    });
  }
}
