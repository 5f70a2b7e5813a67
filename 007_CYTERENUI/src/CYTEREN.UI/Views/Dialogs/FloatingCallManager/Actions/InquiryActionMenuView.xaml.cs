/*
 * Binds the inquiry action menu to its view model on activation. Enter in the search box runs the
 * forward or consultation command depending on Ctrl, buttons and lists are bound, and search text
 * syncs both ways. Everything is disposed on deactivation.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using CYTEREN.UI.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Inquiry;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

public partial class InquiryActionMenuView : ReactiveUserControl<InquiryActionMenuViewModel>
{
	public InquiryActionMenuView()
	{
		InitializeComponent();

		// in inquiry view when ctrl is pressed transfer call
		this.WhenActivated(disposable =>
		{
			// Enter key-ups are tagged with whether Ctrl is held at release time. Publish/RefCount
			// lets both branches below share one KeyUp subscription.
			var releaseSearchInput = TextBoxSearch.Events().KeyUp
				.Select(e => new { e.Key, IsCtrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control })
				.Where(x => x.Key == Key.Enter)
				.Publish()
				.RefCount();

			releaseSearchInput
				.Where(x => x.IsCtrl)
				.Select(_ => Unit.Default)
				.InvokeCommand(this, x => x.ViewModel!.CommandForwardCall)
				.DisposeWith(disposable);

			// Enter without Ctrl places a consultation call instead, so each Enter press reaches
			// exactly one of the two commands.
			releaseSearchInput
				.Where(x => !x.IsCtrl)
				.Select(_ => Unit.Default)
				.InvokeCommand(this, x => x.ViewModel!.CommandPlaceConsultationCall)
				.DisposeWith(disposable);

			this.BindCommand(ViewModel, viewModel => viewModel.CommandHoldCall, view => view.ButtonHoldCall)
				.DisposeWith(disposable);

			this.BindCommand(ViewModel, viewModel => viewModel.CommandForwardCall, view => view.ButtonForwardCall)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel,
					viewModel => viewModel.ParkedParticipants,
					view => view.ItemsControlParkedParticipants.ItemsSource)
				.DisposeWith(disposable);

			this.OneWayBind(ViewModel,
					viewModel => viewModel.StatusFieldViewModels,
					view => view.ItemsControlStatusFields.ItemsSource)
				.DisposeWith(disposable);

			// Two-way binding: typing updates SearchTerm, and view model changes to SearchTerm
			// rewrite the box text.
			this.Bind(ViewModel,
				viewModel => viewModel.SearchTerm,
				view => view.TextBoxSearch.Text).DisposeWith(disposable);
		});
	}
}
