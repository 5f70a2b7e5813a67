/*
 * Connects a quick search control to its view model while the view is active. Picking a list item
 * in the custom search box, in either the pre- or post-selection event, runs the place-call
 * command, and the call button runs it as well. The redial toggle is unchecked on Enter and
 * whenever the host window moves, changes state or is deactivated. The phone number decides
 * whether the call button or the redial toggle is shown, and the drop-down and toggle states are
 * pushed back into the view model.
 */
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CYTEREN.UI.ViewModels;
using CYTEREN.UI.Controls;

namespace CYTEREN.UI.Views
{
    public partial class QuickSearchView : ReactiveUserControl<QuickSearchViewModel>
    {
        public QuickSearchView()
        {
            InitializeComponent();

            // Everything here runs on each activation and is added to the disposable, so it ends
            // on deactivation. The window lookups assume the control already sits inside a window,
            // as the null-forgiving operator shows.
            this.WhenActivated((CompositeDisposable disposable) =>
            {
                this.Events().PreviewKeyUp
                    .Where(x => x.Key == Key.Enter)
                    .Subscribe(_ => ToggleButtonRedial.IsChecked = false)
                    .DisposeWith(disposable);

                // Selections with any other cause are dropped. The event is mapped to Unit so it
                // matches the command's input.
                Observable.FromEventPattern(CustomSearchTextBox, "PreSelectionFinished")
                    .Where(x => x.EventArgs is PreSelectionFinishedArgs args && args.EventCause == CYTEREN.UI.Controls.EventCause.ListitemSelected)
                    .Select(x => Unit.Default)
                    .InvokeCommand(ViewModel, x => x.PlaceCallCommand)
                    .DisposeWith(disposable);

                Observable.FromEventPattern(CustomSearchTextBox, "PostSelectionFinished")
                    .Where(x => x.EventArgs is PostSelectionFinishedArgs args && args.EventCause == CYTEREN.UI.Controls.EventCause.ListitemSelected)
                    .Select(x => Unit.Default)
                    .InvokeCommand(ViewModel, x => x.PlaceCallCommand)
                    .DisposeWith(disposable);

                Window.GetWindow(this)!.Events().LocationChanged
                    .Subscribe(_ => ToggleButtonRedial.IsChecked = false)
                    .DisposeWith(disposable);

                Window.GetWindow(this)!.Events().StateChanged
                    .Subscribe(_ => ToggleButtonRedial.IsChecked = false)
                    .DisposeWith(disposable);

                Window.GetWindow(this)!.Events().Deactivated
                    .Subscribe(_ => ToggleButtonRedial.IsChecked = false)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, viewModel => viewModel.PlaceCallCommand, view => view.ButtonCall)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.QuickSearchRedials, view => view.ControlQuickSearchRedials.ViewModel)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.CustomSearchTextBox.Text)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, viewModel => viewModel.SelectedStatusField, view => view.CustomSearchTextBox.SelectedItem)
                    .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ViewModel!.PhoneNumber)
                    .Subscribe((phoneNumber) =>
                    {
                        // A null or empty number shows the redial toggle instead of the call
                        // button. For example, "" shows redial, while "123" shows call.
                        if (string.IsNullOrEmpty(phoneNumber))
                        {
                            ButtonCall.Visibility = Visibility.Collapsed;
                            ToggleButtonRedial.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ButtonCall.Visibility = Visibility.Visible;
                            ToggleButtonRedial.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposable);

                // WhenAnyValue also emits the current value when subscribed, so the view model
                // gets the drop-down state right away, not only after the first change.
                this.WhenAnyValue(x => x.CustomSearchTextBox.IsDropDownOpen)
                    .BindTo(this, x => x.ViewModel!.IsPopupOpen)
                    .DisposeWith(disposable);

                this.WhenAnyValue(x => x.ToggleButtonRedial.IsChecked)
                    .BindTo(this, x => x.ViewModel!.IsRedialsPopupOpen)
                    .DisposeWith(disposable);

                // Keeps DataContext equal to the view model, including after ViewModel is
                // replaced, so bindings declared in markup resolve against it.
                this.WhenAnyValue(x => x.ViewModel!)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }
    }
}
