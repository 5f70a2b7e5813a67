/*
 * Shows a connected call in WPF and links the controls to the view model's call-handling commands
 * and state. All wiring happens once the view activates. Tab key-ups in the search box are routed
 * by the Ctrl modifier to forward or consultation calls. Buttons are bound to commands and text
 * blocks to call details. Most panels appear only while IsConnected is true, and the search term
 * decides whether favorites or search results are shown.
 */
using Splat;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Helper.Converters.TypeConverters;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;
using CYTEREN.UI.ViewModels.Widgets.Operator.Controls;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.Operator.Controls;

public partial class OperatorConnectedCallView : ReactiveUserControl<OperatorConnectedCallViewModel>
{
    public OperatorConnectedCallView()
    {
        InitializeComponent();

        // Each binding is added to the activation disposable, so it is torn down when the view
        // deactivates and rebuilt on the next activation.
        this.WhenActivated(disposable =>
        {
            // Keyboard.Modifiers is read when the key is released, so Ctrl must still be held at
            // key-up. Publish().RefCount() lets both subscribers below share one KeyUp
            // subscription.
            var keysObs = TextBoxSearch.Events().KeyUp
                   .Select(e => new
                   { e.Key, IsCtrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control })
                   .Where(x => x.Key == Key.Tab)
                   .Publish()
                   .RefCount();

            // Ctrl+Tab ignores the typed text and runs the forward command with Unit as its
            // parameter.
            keysObs
                   .Where(x => x.IsCtrl == true)
                   .Select(_ => Unit.Default)
                   .InvokeCommand(this, x => x.ViewModel.CommandForwardCall)
                   .DisposeWith(disposable);

            // Plain Tab passes the current SearchTerm as the command parameter. The two-way
            // binding further down keeps it in step with the search box text.
            keysObs
                   .Where(x => x.IsCtrl == false)
                   .Select(_ => ViewModel.SearchTerm)
                   .InvokeCommand(this, x => x.ViewModel.CommandConsultationCall)
                   .DisposeWith(disposable);



            // BindCommand also ties each button's enabled state to its command's CanExecute.
            this.BindCommand(ViewModel, viewModel => viewModel.CommandHangupCall, view => view.ButtonHangup)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandHoldCall, view => view.ButtonHoldCall)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandTransferConsultationCall, view => view.ButtonTransferConsultationCall)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandForwardCall, view => view.ButtonForwardCall)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CommandSaveNote, view => view.ButtonSaveNote)
                .DisposeWith(disposable);


            // A null or empty peer name shows the localized "unknown" text instead of a blank
            // line.
            this.OneWayBind(ViewModel, viewModel => viewModel.Name, view => view.TextBlockName.Text, peerName => string.IsNullOrEmpty(peerName) ? LocalizationResource.CommonUnknown : peerName)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.Number, view => view.TextBlockNumber.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.CallDuration, view => view.TextBlockCallDuration.Text, new TimeSpanTypeConverter())
                .DisposeWith(disposable);

            // IsConnected drives the note area, held calls, search box and forward button. The
            // transfer button instead follows IsConsultationCallConnected.
            this.OneWayBind(ViewModel, viewModel => viewModel.IsConnected, view => view.BorderNote.Visibility, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.HeldCalls, view => view.ItemsControlHeldCalls.ItemsSource)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.IsConnected, view => view.ItemsControlHeldCalls.Visibility, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.Favorites, view => view.ItemsControlFavorites.ItemsSource)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.IsConnected, view => view.TextBoxSearch.Visibility, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.SearchResults, view => view.ItemsControlSearchResults.ItemsSource)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, x => x.IsConnected, view => view.ButtonForwardCall.Visibility, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, x => x.IsConsultationCallConnected, view => view.ButtonTransferConsultationCall.Visibility, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);


            // Note and SearchTerm are two-way, so typing updates the view model and view-model
            // changes refill the boxes.
            this.Bind(ViewModel, viewModel => viewModel.Note, view => view.TextBoxNote.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.TextBoxSearch.Text)
                .DisposeWith(disposable);

            // Favorites and search results are never shown together. With IsConnected true and
            // SearchTerm "", favorites are visible and results hidden. Typing "a" reverses this.
            // When not connected, both are hidden.
            this.WhenAnyValue(x => x.ViewModel!.IsConnected, x => x.ViewModel!.SearchTerm, (isConnected, searchTerm) => isConnected && string.IsNullOrEmpty(searchTerm))
                .BindTo(this, x => x.ItemsControlFavorites.Visibility, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);

            // This is the same condition as the favorites binding, but requires a non-empty search
            // term.
            this.WhenAnyValue(x => x.ViewModel!.IsConnected, x => x.ViewModel!.SearchTerm, (isConnected, searchTerm) => isConnected && !string.IsNullOrEmpty(searchTerm))
                .BindTo(this, x => x.ItemsControlSearchResults.Visibility, new BooleanToVisibilityTypeConverter())
                .DisposeWith(disposable);
        });
    }
}
