/*
 * Starts the WPF program as a single instance per Windows user. A named mutex tells a later start
 * that an instance is already running; that start forwards its command line to the running
 * instance's main window by WM_COPYDATA and quits. The first instance loads the settings, starts
 * the SIP stack, builds the Bootstrapper, shows the main view and then the login dialog. Command
 * line arguments are acted on only after a successful login, and on exit the instance saves the
 * settings and releases what startup set up.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Microsoft.Toolkit.Uwp.Notifications;
using NLog;
using Splat;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels;
using CYTEREN.UI.ViewModels.Dialogs.Login;
using CYTEREN.Utils.CommandLine;

namespace CYTEREN.UI;

/// <summary>
/// The program's start: one instance per user (a second start hands its command line to the running one),
/// the settings, the SIP stack, the <see cref="Bootstrapper"/>, the main view and the login.
/// </summary>
public partial class App : Application
{
    private const int WmCopyData = 0x004A;
    private const char ArgumentSeparator = '\n';

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private Mutex? _singleInstanceMutex;
    private MainViewModel? _mainViewModel;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // The mutex name contains the user name, so each user on a machine gets their own
        // instance; isFirstInstance is false when the mutex already exists.
        _singleInstanceMutex = new Mutex(true, $"CYTEREN.UI-{Environment.UserName}", out var isFirstInstance);
        if (!isFirstInstance)
        {
            // A start raised by a toast activation forwards nothing; any other second start hands
            // its arguments over before quitting.
            if (!ToastNotificationManagerCompat.WasCurrentProcessToastActivated())
            {
                SendCommandLineToRunningInstance(e.Args);
            }

            _singleInstanceMutex.Dispose();
            _singleInstanceMutex = null;
            Shutdown();
            return;
        }

        SettingsManager.Load();
        SipService.InitializeSipStack();
        _ = new Bootstrapper();

        _mainViewModel = Locator.Current.GetService<MainViewModel>()!;
        var dialogService = Locator.Current.GetService<IDialogService>()!;
        dialogService.ShowCustom(_mainViewModel, nameof(MainViewModel));
        dialogService.MainWindow.Closed += (_, _) => Shutdown();

        var commandLineArgs = e.Args.Length > 0 ? CommandLineArgsUtils.ParseCommandLineArgs(e.Args) : null;
        // A result other than true closes the main window, and its Closed handler then shuts the
        // program down.
        dialogService.ShowDialog(new LoginViewModel { DoAutomaticLogin = true }, nameof(LoginViewModel), loggedIn =>
        {
            if (loggedIn != true)
            {
                dialogService.MainWindow?.Close();
                return;
            }

            if (commandLineArgs is not null)
            {
                _mainViewModel.HandleCommandLineArgs(commandLineArgs);
            }
        });
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // _mainViewModel is set only in the first instance, so a second instance skips this
        // cleanup; its mutex field is already null, so the release below is skipped as well.
        if (_mainViewModel is not null)
        {
            SettingsManager.Save();
            _mainViewModel.Dispose();
            ToastNotificationManagerCompat.Uninstall();
            SipService.UnInitializeSipStack();
            LogManager.Shutdown();
        }

        _singleInstanceMutex?.ReleaseMutex();
        _singleInstanceMutex?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Hands the arguments, one per line, to the main window of the running instance in a WM_COPYDATA message
    /// (read there by <see cref="CommandLineArgsUtils.CreateCommandLineArgs"/>).
    /// </summary>
    private static void SendCommandLineToRunningInstance(string[] args)
    {
        using var currentProcess = Process.GetCurrentProcess();
        var mainWindowHandle = Process.GetProcessesByName(currentProcess.ProcessName)
            .Where(process => process.Id != currentProcess.Id)
            .Select(process => process.MainWindowHandle)
            .FirstOrDefault(handle => handle != IntPtr.Zero);
        if (mainWindowHandle == IntPtr.Zero)
        {
            Logger.Warn("The running instance has no main window to hand the command line to");
            return;
        }

        // Example: the arguments "/a" and "b" give "/a\nb", five UTF-16 characters, so DataSize is
        // 10 bytes.
        var text = string.Join(ArgumentSeparator, args);
        var data = Marshal.StringToHGlobalUni(text);
        var copyData = new CopyData { Type = IntPtr.Zero, DataSize = text.Length * sizeof(char), Data = data };
        var copyDataPointer = Marshal.AllocHGlobal(Marshal.SizeOf<CopyData>());
        try
        {
            Marshal.StructureToPtr(copyData, copyDataPointer, false);
            // SendMessage returns only after the receiving window has handled the message, so both
            // unmanaged blocks can be freed in finally.
            SendMessage(mainWindowHandle, WmCopyData, IntPtr.Zero, copyDataPointer);
        }
        finally
        {
            Marshal.FreeHGlobal(copyDataPointer);
            Marshal.FreeHGlobal(data);
        }
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessage(IntPtr windowHandle, int message, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Laid out sequentially to match the Win32 COPYDATASTRUCT: a caller-defined value, the byte
    /// count, then the pointer to the data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct CopyData
    {
        public IntPtr Type;
        public int DataSize;
        public IntPtr Data;
    }
}
