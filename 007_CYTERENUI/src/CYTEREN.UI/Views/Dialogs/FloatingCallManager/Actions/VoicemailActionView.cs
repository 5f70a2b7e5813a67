/*
 * Hosts the voicemail action view model; beyond building its layout, it sets up no bindings or
 * activation logic.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Voicemail;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

public partial class VoicemailActionView
  : ReactiveUserControl<VoicemailActionViewModel>, IViewFor<VoicemailActionViewModel>
{
  public VoicemailActionView()
  {
    InitializeComponent();
  }
}
