/*
 * Shows one incoming file in a chat: its name, its transfer progress, and buttons to accept or
 * reject it. Every binding is made inside WhenActivated and tied to that activation's disposable,
 * so it is torn down when the control deactivates.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Chat.Controls;

namespace CYTEREN.UI.Views.Widgets.Chat.Controls;

/// <summary>
/// Interaction logic for ChatFileTransferView.xaml
/// </summary>
public partial class ChatFileTransferView : ReactiveUserControl<ChatFileTransferViewModel> {
	public ChatFileTransferView() {
		InitializeComponent();
		this.WhenActivated(
			disposable => {
				this.BindCommand(ViewModel,
						viewModel => viewModel.CommandReceiveFile,
						view => view.ButtonReceiveFile)
					.DisposeWith(disposable);
				this.BindCommand(ViewModel,
						viewModel => viewModel.CommandRejectFile,
						view => view.ButtonRejectFile)
					.DisposeWith(disposable);
				this.OneWayBind(ViewModel,
						viewModel => viewModel.FileName,
						view => view.TextBlockFileName.Text)
					.DisposeWith(disposable);
                this.OneWayBind(ViewModel,
                		viewModel => viewModel.Progress,
                		view => view.ProgressBarProgress.Value)
                    .DisposeWith(disposable);

				// Copies ViewModel into DataContext so that plain XAML bindings resolve against
				// the same view model as these typed bindings.
				this.WhenAnyValue(x => x.ViewModel)
					.BindTo(this, x => x.DataContext)
					.DisposeWith(disposable);
			}
		);
	}
}
