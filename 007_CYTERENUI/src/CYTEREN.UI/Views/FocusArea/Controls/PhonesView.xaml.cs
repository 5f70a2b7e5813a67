/*
 * Shows the view model's phones in a list box and keeps the list's selection in step with the
 * selected phone.
 */
using System.Reactive.Disposables.Fluent;
using ReactiveUI;

namespace CYTEREN.UI.Views.FocusArea.Controls;

/// <summary>
///   Interaktionslogik für PhonesView.xaml
/// </summary>
public partial class PhonesView : ReactiveUserControl<ViewModels.FocusArea.Controls.PhonesViewModel>
{
   public PhonesView()
   {
      InitializeComponent();

      this.WhenActivated(disposable =>
      {
         this.OneWayBind(ViewModel, viewModel => viewModel.Phones,
            view => view.ListBoxPhones.ItemsSource)
            .DisposeWith(disposable);

         // This two-way binding means a click in the list sets SelectedPhone, and setting
         // SelectedPhone in the view model moves the list's selection.
         this.Bind(ViewModel, viewModel => viewModel.SelectedPhone, view => view.ListBoxPhones.SelectedItem)
            .DisposeWith(disposable);
      });
   }
}
