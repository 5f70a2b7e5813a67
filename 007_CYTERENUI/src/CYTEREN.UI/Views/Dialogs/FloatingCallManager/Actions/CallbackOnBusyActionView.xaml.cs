/*
 * Code-behind for the callback-on-busy action view; it only loads its XAML and adds no bindings in
 * code.
 */
using ReactiveUI;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

public partial class CallbackOnBusyActionView : ReactiveUserControl<ViewModels.Dialogs.FloatingCallManager.Actions.CallbackOnBusy.CallbackOnBusyActionViewModel>
{
  public CallbackOnBusyActionView()
  {
    InitializeComponent();
  }
}
