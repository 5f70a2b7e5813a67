/*
 * Main window view model that turns command-line arguments into fax work, either queued sends or
 * open send dialogs, and reacts to window events through reactive commands. Services come from the
 * constructor or, when omitted, from the Splat locator. The view drives it by running the state,
 * location and closing commands. On closing, a confirmation dialog may cancel the close; otherwise
 * open dialogs are closed in full mode and the window geometry is written to the shared settings
 * for the next launch.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Interop;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Connection;
using CYTEREN.Domain.Services.Fax;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Neon;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.Domain.Services.Update;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Windows;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Dialogs.Messages;
using CYTEREN.UI.ViewModels.Widgets.FaxQueue.Dialogs;
using CYTEREN.UI.Views;
using CYTEREN.Utils.CommandLine;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CommonUtils = CYTEREN.Utils.CommonUtils;
using Rect = System.Windows.Rect;
using SettingsManager = CYTEREN.UI.Various.SettingsManager;
using ToastNotificationManagerCompat = Microsoft.Toolkit.Uwp.Notifications.ToastNotificationManagerCompat;
using Window = System.Windows.Window;
using Splat;

namespace CYTEREN.UI.ViewModels
{
    public partial class MainViewModel : DialogViewModel
    {
        private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

        /// <summary>
        /// Owned by this view model and disposed in Dispose along with the startup controller
        /// below.
        /// </summary>
        private readonly NotificationController _notificationController =
            new NotificationController(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

        private readonly StartupController _startupController =
            new StartupController(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

        private readonly IOneHubConnectionService _oneHubConnectionService;
        private readonly IOneHubMeService _oneHubMeService;
        private readonly IPhoneService _phoneService;
        private readonly INeonService _neonService;
        private readonly IUpdateService _updateService;
        private readonly IFaxQueueService _faxQueueService;
        private readonly IDialogService _dialogService;
        private readonly IWindowModeService _windowModeService;
        private readonly IWindowInteropService _windowInteropService;
        private readonly IPhoneNumberConverterService _phoneNumberConverterService;
        private bool _disposed;

        /// <summary>
        /// Reactive property: setting it raises change notification for bindings.
        /// </summary>
        [Reactive] public bool IsActive { get; set; }
        /// <summary>
        /// Only changed by the location command, so it follows the screen the window is currently
        /// on.
        /// </summary>
        [Reactive] public double MaxContentHeight { get; private set; }

        public FullViewModel FullViewModel { get; set; }

        public ReactiveCommand<WindowState, Unit> CommandOnStateChanged { get; }
        public ReactiveCommand<WindowInteropHelper, Unit> CommandOnLocationChanged { get; }
        public ReactiveCommand<WindowCloseParams, Unit> CommandOnClosing { get; }
        public ReactiveCommand<Unit, Unit> CommandSwitchToCompactMode { get; }

        public MainViewModel(IOneHubConnectionService oneHubConnectionService = null,
            IOneHubMeService oneHubMeService = null,
            IPhoneService phoneService = null,
            INeonService neonService = null,
            IUpdateService updateService = null,
            IFaxQueueService faxQueueService = null,
            IDialogService dialogService = null,
            IWindowModeService windowModeService = null,
            IWindowInteropService windowInteropService =  null,
            IPhoneNumberConverterService phoneNumberConverterService = null)
        {
            // Each argument left null falls back to the registered service, so callers can inject
            // only the services they want to replace.
            _oneHubConnectionService = oneHubConnectionService ?? Splat.Locator.Current.GetService<IOneHubConnectionService>();
            _oneHubMeService = oneHubMeService ?? Splat.Locator.Current.GetService<IOneHubMeService>();
            _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();
            _neonService = neonService ?? Splat.Locator.Current.GetService<INeonService>();
            _updateService = updateService ?? Splat.Locator.Current.GetService<IUpdateService>();
            _faxQueueService = faxQueueService ?? Splat.Locator.Current.GetService<IFaxQueueService>();
            _phoneNumberConverterService = phoneNumberConverterService ?? Splat.Locator.Current.GetService<IPhoneNumberConverterService>();
            _dialogService = dialogService ?? Splat.Locator.Current.GetService<IDialogService>();
            _windowModeService = windowModeService ?? Splat.Locator.Current.GetService<IWindowModeService>();
            _windowInteropService = windowInteropService.EnsureService<IWindowInteropService>();
            FullViewModel = new FullViewModel();

            // Each command wraps a private handler taking the window data the view passes in; all
            // four are disposed in Dispose.
            CommandOnStateChanged = ReactiveCommand.Create<WindowState>(OnStateChanged);
            CommandOnLocationChanged = ReactiveCommand.Create<WindowInteropHelper>(OnLocationChanged);
            CommandOnClosing = ReactiveCommand.Create<WindowCloseParams>(OnClosing);
            CommandSwitchToCompactMode = ReactiveCommand.Create(SwitchToCompactMode);
        }

        /// <summary>
        /// Returns true on every path, including argument types that match no case.
        /// </summary>
        public bool HandleCommandLineArgs(CommandLineArgs args)
        {
            // The permission is read once, and all three fax cases are gated on it.
            var isFaxPermissionGranted = _oneHubMeService.IsPermissionGranted("fax");

            // Cases are tested in order, so the specific fax argument types are checked before the
            // common one. Without fax permission, fax arguments fall through to the remaining
            // labels, and if none matches nothing is done.
            switch (args)
            {
                case FaxCommandLineArgs faxArgs when isFaxPermissionGranted:
                    HandleFaxArgs(faxArgs);
                    break;

                case FaxPrinterCommandLineArgs faxPrinterArgs when isFaxPermissionGranted:
                    HandleFaxPrinterArgs(faxPrinterArgs);
                    break;

                case SerialFaxCommandLineArgs serialFaxArgs when isFaxPermissionGranted:
                    HandleSerialFaxArgs(serialFaxArgs);
                    break;

                case CommonCommandLineArgs commonArgs:
                    HandleCommonArgs(commonArgs);
                    break;
            }

            return true;
        } 

        private void OnStateChanged(WindowState windowState)
        {
            // Only hides when the window is minimized and the tray setting is on; otherwise the
            // minimize proceeds normally.
            if (IsDesiredToHide(windowState))
            {
                _dialogService.Hide(nameof(MainViewModel));
            }
        }

        private void OnLocationChanged(WindowInteropHelper interopHelper)
        {
            // Passes the full view's title bar height so the helper can account for it when
            // computing the usable height.
            MaxContentHeight = CYTEREN.Utils.Helper.ScreenHelper.GetMaxContentHeight(interopHelper, FullView.TitleBarHeight);
        }
        
        private void OnClosing(WindowCloseParams closeParams)
        {
            // Because of short-circuiting, the confirmation dialog appears only when the close
            // message is not suppressed, the window is in full mode and no update has been
            // initialized. Example: user declines, so the close is cancelled and the method
            // returns before any geometry is saved.
            if (IsCloseMessageRequired() && !_updateService.IsUpdateInitialized() && !ConfirmExitWithCloseMessage())
            {
                closeParams.EventArgs.Cancel = true;
                return;
            }

            // In compact mode the dialogs opened under this view model's name are left open.
            if (_windowModeService.WindowMode == WindowMode.Full)
            {
                _dialogService.CloseAll(nameof(MainViewModel));
            }
            
            var windowRect = closeParams.WindowBounds;
            var windowState = closeParams.WindowState;
            var restoreBounds = closeParams.RestoreBounds;
            var dpi = closeParams.Dpi;
            
            SetWindowProperties(windowRect, windowState, restoreBounds, dpi);
        }

        private void SwitchToCompactMode()
        {
            // The floating call manager dialog is closed by name before the mode switch.
            _dialogService.Close("FloatingCallManagerViewModel");
            _windowModeService.SwitchMode(WindowMode.Compact);
        }

        private void HandleFaxArgs(FaxCommandLineArgs faxArgs)
        {
            var pdfFilePaths = faxArgs.PdfFiles;

            // A null or empty file list ends the method without showing or queueing anything.
            if(pdfFilePaths == null || pdfFilePaths.Any() == false)
            {
                return;
            }

            // If CommonUtils.FilesExists rejects the paths, no file in the batch is sent.
            if(!CommonUtils.FilesExists(pdfFilePaths))
            {
                return;
            }

            var faxNumber = faxArgs.FaxNumber;

            if(string.IsNullOrEmpty(faxNumber))
            {
                // With no number, each PDF opens its own send dialog under a fresh base64 GUID
                // key, so several dialogs can be open at once.
                var sendFaxViewModels = pdfFilePaths.Select(pdfFile => new SendFaxViewModel(pdfFile));
                foreach(var sendFaxViewModel in sendFaxViewModels)
                {
                    _dialogService.Show(sendFaxViewModel, CommonUtils.GetBase64EncodedGuid());
                }
            }
            else
            {
                // With a number, every file becomes a separate queue entry to that number: two
                // PDFs give two entries.
                foreach(var filePath in pdfFilePaths)
                {
                    var queuedFax = new QueuedFax {
                        FaxNumber = faxNumber,
                        FilePath = filePath,
                        DeleteTemporaryFile = faxArgs.DeletePdfAfterSent
                    };

                    _faxQueueService.Enqueue(queuedFax);
                }
            }
        }

        private void HandleFaxPrinterArgs(FaxPrinterCommandLineArgs faxPrinterArgs)
        {
            var pdfFilePath = faxPrinterArgs.PdfFile;

            if(!File.Exists(pdfFilePath))
            {
                return;
            }

            var txtFilePath = faxPrinterArgs.TextFile;
            // The fax number comes from the accompanying text file, normalized through the
            // converter service.
            var faxNumber = FaxQueueUtils.ExtractFaxNumber(txtFilePath, _phoneNumberConverterService);

            if(string.IsNullOrEmpty(faxNumber))
            {
                var sendFaxViewModel = new SendFaxViewModel(pdfFilePath);
                _dialogService.Show(sendFaxViewModel, CommonUtils.GetBase64EncodedGuid());
            }
            else
            {
                var queuedFax = new QueuedFax {
                    FaxNumber = faxNumber,
                    FilePath = pdfFilePath,
                    DeleteTemporaryFile = true
                };

                _faxQueueService.Enqueue(queuedFax);
            }
        }

        private void HandleSerialFaxArgs(SerialFaxCommandLineArgs serialFaxArgs)
        {
            if(string.IsNullOrEmpty(serialFaxArgs.SerialFaxInputFile))
            {
                return;
            }

            // Reads the input file into queued faxes, passing on the output file and deletion
            // flag.
            var queuedFaxes = FaxQueueUtils.ReadInputFile(
                serialFaxArgs.SerialFaxInputFile, 
                serialFaxArgs.SerialFaxOutputFile, 
                serialFaxArgs.DeletePdfFilesAfterSent, 
                _phoneNumberConverterService
            );
            
            foreach(var queuedFax in queuedFaxes)
            {
                // Entries without a number fall back to an interactive send dialog; the rest are
                // queued as read, keeping their own settings.
                if(string.IsNullOrEmpty(queuedFax.FaxNumber))
                {
                    var sendFaxViewModel = new SendFaxViewModel(queuedFax.FilePath);
                    _dialogService.Show(sendFaxViewModel, CommonUtils.GetBase64EncodedGuid());
                }
                else
                {
                    _faxQueueService.Enqueue(queuedFax);
                }
            }
        }

        private bool IsDesiredToHide(WindowState windowState)
        {
            // Both conditions are required.
            return windowState == WindowState.Minimized && 
                   SettingsManager.Settings.MinimizeToTrayIcon;
        }
        
        private bool IsCloseMessageRequired()
        {
            return SettingsManager.Settings.SuppressCloseMessage == false && _windowModeService.WindowMode == WindowMode.Full;
        }

        private bool IsGrpcConnected()
        {
            return _oneHubConnectionService?.ServicesConnected() ?? false;
        }

        private bool ConfirmExitWithCloseMessage()
        {
            bool? dialogResult = null;

            // The result is captured by the callback, and the variable starts as null.
            _dialogService.ShowDialog<CloseMessageViewModel>(nameof(CloseMessageViewModel), b => { dialogResult = b; });

            // Only an explicit true confirms the exit; null (callback not run) or false both count
            // as declining.
            return dialogResult.HasValue && dialogResult.Value;
        }

        private void SetWindowProperties(Rect windowRect, WindowState windowState, Rect restoreBounds, double dpi)
        {
            // When minimized, the restore bounds are stored instead of the current bounds, so the
            // saved position and size are those of the normal window.
            if (windowState == WindowState.Minimized)
            {
                SettingsManager.Settings.Top = restoreBounds.Top;
                SettingsManager.Settings.Left = restoreBounds.Left;
                SettingsManager.Settings.Width = restoreBounds.Width;
                SettingsManager.Settings.Height = restoreBounds.Height;
            }
            else
            {
                SettingsManager.Settings.Left = windowRect.X;
                SettingsManager.Settings.Top = windowRect.Y;
                SettingsManager.Settings.Width = windowRect.Width;
                SettingsManager.Settings.Height = windowRect.Height;
            }

            // The DPI is stored with the bounds so the saved geometry can be read against it.
            SettingsManager.Settings.Dpi = dpi;
            // If the mode service recorded a state from before compact mode, that state is saved
            // instead of the current one.
            SettingsManager.Settings.WindowState = _windowModeService.WindowStateBeforeCompactMode ?? windowState;
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated calls skip releasing this class's resources, while the base
            // Dispose is still called each time.
            if (!_disposed)
            {
                // Owned objects are released only on an explicit dispose, not from a finalizer
                // path.
                if (disposing)
                {
                    _notificationController.Dispose();
                    _startupController.Dispose();
                    CommandOnStateChanged.Dispose();
                    CommandOnLocationChanged.Dispose();
                    CommandOnClosing.Dispose();
                    CommandSwitchToCompactMode?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
