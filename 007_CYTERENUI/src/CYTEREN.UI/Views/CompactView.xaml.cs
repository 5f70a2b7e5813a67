/*
 * Code-behind for the compact window. The constructor resolves the window-mode and dialog services
 * and registers this window as both the compact window and the dialog owner. Each activation docks
 * it to the screen picked at construction, wires its events and bindings, and hands them to the
 * activation disposable. A display-settings change re-docks on the same device or the primary
 * screen and unpins. Shrinking is held back while the view model asks for it.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using ReactiveUI;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels;
using CYTEREN.UI.Various;
using CYTEREN.Utils.AppBar;
using CYTEREN.Utils.Helper;

namespace CYTEREN.UI.Views
{
    public partial class CompactView
    {
        /// <summary>
        /// Both services are optional parameters. Each is passed through
        /// ValidateUtils.EnsureService, and only the returned value is used afterwards.
        /// </summary>
        public CompactView(Services.Windows.IWindowModeService windowModeService = null, Services.Dialogs.IDialogService dialogService = null)
        {
            InitializeComponent();

            windowModeService = ValidateUtils.EnsureService(windowModeService);
            dialogService = ValidateUtils.EnsureService(dialogService);
            // The screen is read once here, so every later activation docks to this same screen
            // rather than to wherever the window now is.
            var targetScreen = windowModeService.GetFullWindowScreen();
            windowModeService.CompactWindow = this;
            dialogService.MainWindow = this;
            this.WhenActivated(disposable =>
            {
                Dock(targetScreen);

                // This seeds the height limit on activation. The LocationChanged binding below
                // only updates it after the window moves.
                PopupFocusArea.MaxHeight = GetMaxContentHeight();

                this.Events()
                    .Closing
                    .InvokeCommand(this, x => x.ViewModel.CommandOnViewClosing)
                    .DisposeWith(disposable);

                // Every time the window is activated it expands, whatever state it was in.
                this.Events()
                    .Activated
                    .Select(_ => Unit.Default)
                    .Subscribe(_ => Expand())
                    .DisposeWith(disposable);

                this.Events()
                    .LocationChanged
                    .Select(_ => GetMaxContentHeight())
                    .BindTo(this, x => x.PopupFocusArea.MaxHeight)
                    .DisposeWith(disposable);

                DragBorder.Events()
                    .MouseLeftButtonDown
                    .Subscribe(_ => DragAndSnap())
                    .DisposeWith(disposable);

                DragBorder.Events()
                    .MouseLeftButtonUp
                    .Subscribe(_ => DropAndDock())
                    .DisposeWith(disposable);

                // Checking the pin sends the window itself as the command parameter. Unchecking
                // sends Unit.Default.
                ToggleButtonPin.Events()
                    .Checked
                    .Select(_ => (Window)this)
                    .InvokeCommand(ViewModel, x => x.CommandPin)
                    .DisposeWith(disposable);

                ToggleButtonPin.Events()
                    .Unchecked
                    .Select(_ => Unit.Default)
                    .InvokeCommand(ViewModel, x => x.CommandUnpin)
                    .DisposeWith(disposable);

                // SystemEvents is static and keeps the handler alive. The matching removal below
                // is what stops a deactivated view from still reacting to display changes.
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += Reposition;

                Disposable
                    .Create(() => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= Reposition)
                    .DisposeWith(disposable);

                this
                    .BindCommand(ViewModel, viewModel => viewModel.CommandSwitchToFullMode, view => view.ButtonSwitchToFullMode)
                    .DisposeWith(disposable);

                this
                    .OneWayBind(ViewModel, viewModel => viewModel.NotificationCounter, view => view.TextBlockNotificationCounter.Text)
                    .DisposeWith(disposable);

                this
                    .OneWayBind(ViewModel, viewModel => viewModel.FocusAreaViewModel, view => view.ContentControlFocusArea.ViewModel)
                    .DisposeWith(disposable);

                this
                    .OneWayBind(ViewModel, viewModel => viewModel.OwnPresenceViewModel, view => view.ContentControlOwnPresence.ViewModel)
                    .DisposeWith(disposable);

                this
                    .OneWayBind(ViewModel, viewModel => viewModel.QuickSearchViewModel, view => view.ContentControlQuickSearch.ViewModel)
                    .DisposeWith(disposable);

                this
                    .OneWayBind(ViewModel, viewModel => viewModel.TopBarVipsViewModel, view => view.ContentControlVips.ViewModel)
                    .DisposeWith(disposable);

                this
                    .OneWayBind(ViewModel, viewModel => viewModel.QuickCallManagerViewModel, view => view.ContentControlQuickCallManager.ViewModel)
                    .DisposeWith(disposable);

                this
                    .OneWayBind(ViewModel, viewModel => viewModel.QuickAudioViewModel, view => view.ControlQuickAudio.ViewModel)
                    .DisposeWith(disposable);

                this
                    .OneWayBind(ViewModel,
                        viewModel => viewModel.NotificationCounter,
                        view => view.BorderNotificationCounter.ToolTip,
                        x => string.Format(LocalizationResource.MainNotificationCounterTooltip, x));

                this
                    .OneWayBind(ViewModel, viewModel => viewModel.ImageUriLogo, view => view.SvgImageLogo.Source)
                    .DisposeWith(disposable);

                this
                    .Bind(ViewModel, viewModel => viewModel.QuickAudioViewModel.IsPopupOpen, view => view.ToggleButtonAudio.IsChecked)
                    .DisposeWith(disposable);

                this
                    .Bind(ViewModel, viewModel => viewModel.FocusAreaViewModel.IsPopupOpen, view => view.ToggleButtonOwnPresence.IsChecked)
                    .DisposeWith(disposable);

                // Pushes the window's own active state into the view model, one way.
                this.WhenAnyValue(x => x.IsActive)
                    .BindTo(ViewModel, x => x.IsActive)
                    .DisposeWith(disposable);

                // Changes to the view model's SuppressShrink flag drive expand or shrink here,
                // alongside the SuppressShrink override.
                this.WhenAnyValue(x => x.ViewModel.SuppressShrink)
                    .Subscribe(OnSuppressShrinkChanged)
                    .DisposeWith(disposable);

                // Keeps DataContext equal to the current ViewModel, including when it is replaced.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);

                // This comes after the Checked subscription above. Setting IsChecked therefore
                // raises Checked and runs CommandPin, restoring the pinned state from settings.
                if (SettingsManager.Settings.PinCompactView)
                {
                    ToggleButtonPin.IsChecked = true;
                }

                // DestroySnap runs when the activation scope is disposed.
                Disposable
                    .Create(DestroySnap)
                    .DisposeWith(disposable);
            });
        }

        /// <summary>
        /// Returns true when there is no view model or the view model asks to suppress. Only
        /// otherwise does the base rule decide.
        /// </summary>
        protected override bool SuppressShrink()
        {
            if (ViewModel == null)
            {
                return true;
            }

            if (ViewModel.SuppressShrink)
            {
                return true;
            }

            return base.SuppressShrink();
        }

        /// <summary>
        /// Handles DisplaySettingsChanged. It unregisters the app bar, then looks for a screen
        /// whose DeviceName matches DockScreen. If that monitor was disconnected, FirstOrDefault
        /// yields null and the primary screen is used.
        /// </summary>
        private void Reposition(object sender, EventArgs e)
        {
            AppBarHelper.Unregister();

            var screenPresent = ScreenHelper.AllScreens.FirstOrDefault(x => x.DeviceName == DockScreen.DeviceName) ?? ScreenHelper.PrimaryScreen;

            // Docking and the delayed shrink are queued at ApplicationIdle priority. Unpin, below,
            // therefore runs first.
            Dispatcher.BeginInvoke(() =>
            {
                Dock(screenPresent);
                ShrinkDelayed();
            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            Unpin();
        }

        private void Unpin()
        {
            ToggleButtonPin.IsChecked = false;
        }

        /// <summary>
        /// When suppression turns on, the window is expanded only if it is shrunk. When suppression
        /// turns off, a delayed shrink starts only if the window is expanded and the mouse is not
        /// over it. For example, turning suppression off while the pointer is on the window leaves
        /// it expanded.
        /// </summary>
        private void OnSuppressShrinkChanged(bool suppressShrink)
        {
            var isShrunk = IsShrunk;

            if (suppressShrink)
            {
                if (isShrunk)
                {
                    Expand();
                }
            }
            else if (!isShrunk && !IsMouseOver)
            {
                ShrinkDelayed();
            }
        }

        private void OnButtonCloseClicked(object sender, RoutedEventArgs e) => Close();

        private double GetMaxContentHeight()
        {
            // The limit is computed from this window's handle and the full view's title bar
            // height. It is recomputed on each move.
            return ScreenHelper.GetMaxContentHeight(new WindowInteropHelper(this), FullView.TitleBarHeight);
        }
    }
}
