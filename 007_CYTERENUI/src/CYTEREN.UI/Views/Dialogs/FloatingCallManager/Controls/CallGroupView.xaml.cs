/*
 * Shows one call group by binding a CallGroupViewModel's call state image and text, call duration,
 * participant and conference participant lists, door camera image, action list and action menu
 * onto named controls. Every binding is created when the view activates and is registered on the
 * activation disposable, so all are torn down on deactivation. Action selection is the only
 * two-way link; everything else flows from view model to view.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using CYTEREN.UI.Helper.Converters.TypeConverters;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions.Base;
using Visibility = System.Windows.Visibility;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Controls
{
  /// <summary>
  /// Interaction logic for CallGroupView.xaml
  /// </summary>
  public partial class CallGroupView : ReactiveUserControl<CallGroupViewModel>
  {
    public CallGroupView()
    {
      // The named controls used below are created here, so this call must come before the
      // activation block touches them.
      InitializeComponent();

      this.WhenActivated(disposable =>
      {
        // DeselectLastItems runs on every selection change of the action list, including changes
        // pushed in by the two-way selection binding further down.
        ListBoxActions.Events().SelectionChanged.Subscribe(e => e.DeselectLastItems()).DisposeWith(disposable);

        this.OneWayBind(ViewModel, 
          viewModel => viewModel!.CallStateImage,
          view => view.ImageCallStateImage.Source).DisposeWith(disposable);
        
        this.OneWayBind(ViewModel, 
          viewModel => viewModel!.CallStateText,
          view => view.TextBlockCallStateText.Text).DisposeWith(disposable);
        
        // A zero duration uses Hidden rather than Collapsed, so the text block keeps its layout
        // space while invisible.
        this.OneWayBind(ViewModel, 
          viewModel => viewModel!.CallDuration,
          view => view.TextBlockCallDuration.Visibility, 
          callDuration => callDuration == TimeSpan.Zero ? Visibility.Hidden : Visibility.Visible).DisposeWith(disposable);

        // The same duration also feeds the text through TimeSpanTypeConverter.
        this.OneWayBind(ViewModel,
          viewModel => viewModel!.CallDuration,
          view => view.TextBlockCallDuration.Text,
          null, new TimeSpanTypeConverter()).DisposeWith(disposable);
        
        this.OneWayBind(ViewModel,
          viewModel => viewModel!.CallParticipantViewModels,
          view => view.ItemsControlParticipants.ItemsSource).DisposeWith(disposable);

        this.OneWayBind(ViewModel,
          viewModel => viewModel!.CallConferenceParticipantViewModels,
          view => view.ItemsControlConferenceParticipants.ItemsSource).DisposeWith(disposable);
        
        // A null camera image collapses the whole border, so it takes no space.
        this.OneWayBind(ViewModel, 
          viewModel => viewModel!.DoorLineCamImage,
          view => view.BorderDoorLineCam.Visibility, 
          doorCameraImage => doorCameraImage is null ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposable);
        
        this.OneWayBind(ViewModel, 
          viewModel => viewModel!.DoorLineCamImage,
          view => view.ImageDoorLineCam.Source).DisposeWith(disposable);
        
        this.OneWayBind(ViewModel,
          viewModel => viewModel!.CallGroupActionViewModels,
          view => view.ListBoxActions.ItemsSource).DisposeWith(disposable);
        
        this.OneWayBind(ViewModel,
          viewModel => viewModel!.CallGroupActionMenuViewModel,
          view => view.ContentControlActionMenu.ViewModel).DisposeWith(disposable);
        
        // Two-way, so picking an action writes SelectedCallGroupActionViewModel, and setting it in
        // the view model selects that list item.
        this.Bind(ViewModel, 
          viewModel => viewModel!.SelectedCallGroupActionViewModel, 
          view => view.ListBoxActions.SelectedItem).DisposeWith(disposable);

        // The view model also becomes the DataContext, so XAML bindings and templates resolve
        // against it whenever it changes.
        this.WhenAnyValue(x => x.ViewModel!).BindTo(this, x => x.DataContext).DisposeWith(disposable);
      });
    }
  }
}
