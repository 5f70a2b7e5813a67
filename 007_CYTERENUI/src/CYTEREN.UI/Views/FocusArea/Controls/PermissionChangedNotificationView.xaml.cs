/*
 * Shows one permission-change notification while the control is active. An image, a time and a
 * text come from the view model, and a button runs its remove command.
 */
using System.Reactive.Disposables.Fluent;
using ReactiveUI;

namespace CYTEREN.UI.Views.FocusArea.Controls;

/// <summary>
///   Interaktionslogik für PermissionChangedNotificationView.xaml
/// </summary>
public partial class PermissionChangedNotificationView : ReactiveUserControl<ViewModels.FocusArea.Controls.PermissionChangedNotificationViewModel>
{
   public PermissionChangedNotificationView()
   {
      InitializeComponent();

      this.WhenActivated(disposable =>
      {
         this.BindCommand(ViewModel, viewModel => viewModel.CommandRemoveNotification, view => view.ButtonRemoveNotification)
            .DisposeWith(disposable);

         this.OneWayBind(ViewModel, viewModel => viewModel.ImageUri, view => view.Image.Source)
            .DisposeWith(disposable);

         // The conversion keeps only the time part in the current culture's short pattern (for
         // example 14:05 or 2:05 PM), so the date is not shown.
         this.OneWayBind(ViewModel, viewModel => viewModel.Timestamp, view => view.TextBlockTime.Text, timestamp => timestamp.ToShortTimeString())
            .DisposeWith(disposable);

         this.OneWayBind(ViewModel, viewModel => viewModel.Text, view => view.TextBlockText.Text)
            .DisposeWith(disposable);
      });
   }
}
