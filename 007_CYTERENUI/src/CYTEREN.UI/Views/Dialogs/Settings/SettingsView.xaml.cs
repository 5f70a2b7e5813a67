/*
 * On activation, binds the settings dialog to its view model: it answers the view model's
 * overview-navigation confirmation, wires the overview button and image, and shows the current
 * category's view model in a content control.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings;

namespace CYTEREN.UI.Views.Dialogs.Settings;

public partial class SettingsView
{
	public SettingsView()
	{
		InitializeComponent();

		this.WhenActivated(
			(CompositeDisposable disposables) => {
				var viewModel = ViewModel;
				if(viewModel is not null)
				{
					// The handler is registered only if a view model exists when the view
					// activates, and it is removed on deactivation.
					viewModel.ConfirmNavigateOverview.RegisterHandler(
						interaction => {
							// The interaction's input is a function; it is called with this view's
							// hosting window, and its return value becomes the interaction's
							// output.
							var result = interaction.Input(Window.GetWindow(this));
							interaction.SetOutput(result);
						}).DisposeWith(disposables);
				}

				this.BindCommand(ViewModel, vm => vm.NavigateOverviewCommand, view => view.ButtonOverview).DisposeWith(disposables);
				this.OneWayBind(
					ViewModel,
					vm => vm.ImageUriOverview,
					view => view.SvgImageOverview.Source).DisposeWith(disposables);

				this.OneWayBind(
					ViewModel,
					vm => vm.CurrentCategory,
					view => view.ContentControl.ViewModel).DisposeWith(disposables);
			});
	}
}
