/*
 * Loads the voicemail action menu layout and, while the control is active, shows the view model's
 * mailboxes in an items list.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Voicemail;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

/// <summary>
///     Interaction logic for VoicemailActionMenuView.xaml
/// </summary>
public partial class VoicemailActionMenuView : ReactiveUI.ReactiveUserControl<VoicemailActionMenuViewModel>
{
    public VoicemailActionMenuView()
    {
        InitializeComponent();

		// The mailbox binding exists only between activation and deactivation; disposing it on
		// deactivation stops updates from a stale view model.
		ReactiveUI.ViewForMixins.WhenActivated(this, disposable =>
		{
			this.OneWayBind(ViewModel,
					viewModel => viewModel.Mailboxes,
					view => view.ItemsControlMailboxes.ItemsSource)
				.DisposeWith(disposable);
		});
	}
}
