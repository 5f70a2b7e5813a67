/*
 * Code-behind for the conference action view; it only loads its XAML and adds no bindings in code.
 */
using ReactiveUI;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

public partial class ConferenceActionView : ReactiveUserControl<ViewModels.Dialogs.FloatingCallManager.Actions.Conference.ConferenceActionViewModel>
{
  public ConferenceActionView()
  {
    InitializeComponent();
  }
}
