/*
 * While active, fills the mailbox list from the view model's MailboxInfos. It also keeps
 * DataContext pointed at the current view model, so plain XAML bindings inside the control resolve
 * against it.
 */
#region using directives

using System.Reactive.Disposables;

using ReactiveUI;

using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;

#endregion

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls.OtherActions
{
  public partial class VoicemailActionMenuView : ReactiveUserControl<VoicemailActionMenuViewModel>
  {
    #region Constructors

    public VoicemailActionMenuView()
    {
      this.InitializeComponent();

      this.WhenActivated(disposable =>
      {
        this.OneWayBind(ViewModel, viewModel => viewModel.MailboxInfos, view => view.ItemsControlMailboxes.ItemsSource)
            .DisposeWith(disposable);

        // Each time ViewModel is replaced, DataContext follows.
        this.WhenAnyValue(x => x.ViewModel)
            .BindTo(this, x => x.DataContext)
            .DisposeWith(disposable);
      });
    }

    #endregion
  }
}
