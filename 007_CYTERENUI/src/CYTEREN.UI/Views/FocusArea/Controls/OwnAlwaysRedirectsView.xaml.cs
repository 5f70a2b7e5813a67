/*
 * Connects the redirections control to its view model while the control is active. Two buttons run
 * view model commands, and the toggle button's label follows a description property. A list box
 * shows the always-on redirections.
 */
using System.Reactive.Disposables.Fluent;
using ReactiveUI;

namespace CYTEREN.UI.Views.FocusArea.Controls;

/// <summary>
///   Interaktionslogik für OwnAlwaysRedirectsView.xaml
/// </summary>
public partial class OwnAlwaysRedirectsView : ReactiveUserControl<ViewModels.FocusArea.Controls.OwnAlwaysRedirectsViewModel>
{
   public OwnAlwaysRedirectsView()
   {
      InitializeComponent();

      // Bindings are created on each activation and added to the disposable, so they are torn down
      // on deactivation and none outlives the activation that made it.
      this.WhenActivated(disposable =>
      {
         this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenRedirectSettingsDialog,
            view => view.ButtonOpenRedirectSettingsDialog)
            .DisposeWith(disposable);

         this.BindCommand(ViewModel, viewModel => viewModel.CommandToggleRedirections,
            view => view.ButtonToggleRedirections)
            .DisposeWith(disposable);

         // This one-way binding replaces the toggle button's content with the description text, so
         // the label updates whenever the view model reports a change to that property.
         this.OneWayBind(ViewModel, viewModel => viewModel.ToggleRedirectionsDescription,
            view => view.ButtonToggleRedirections.Content)
            .DisposeWith(disposable);

         this.OneWayBind(ViewModel, viewModel => viewModel.OwnAlwaysRedirections,
            view => view.ListBoxRedirections.ItemsSource)
            .DisposeWith(disposable);
      });
   }
}
