/*
 * Holds the application's main window and uses it to get its native handle and screen and to bring
 * it back to the front. Until SetMainWindow runs, the handle is IntPtr.Zero, the screen is the
 * primary one and reactivation does nothing.
 */
using System;
using System.Windows;
using CYTEREN.UI.Views.Dialogs.Base;
using CYTEREN.Utils;
using CYTEREN.Utils.Helper;
using static CYTEREN.Utils.DispatcherUtils;

namespace CYTEREN.UI.Helper
{
    public static class WindowHelper
    {
        public static Window MainWindow { get; private set; }

        /// <summary>
        /// Yields IntPtr.Zero when no main window is set or the window does not implement
        /// IDialogView.
        /// </summary>
        public static IntPtr MainWindowHandle => Invoke(() => (MainWindow as IDialogView)?.InteropHelper.Value.Handle) ?? IntPtr.Zero;

        public static ScreenHelper MainWindowScreen => MainWindowHandle != IntPtr.Zero ? ScreenHelper.FromHandle(MainWindowHandle) : ScreenHelper.PrimaryScreen;


        // -------------------

        public static void Reactivate(Window window)
        {
            if (window == null)
                return;

            if (!window.IsVisible)
                window.Show();

            // Showing and restoring come before activation, so the activation attempt acts on a
            // visible, non-minimized window.
            if (window.WindowState == WindowState.Minimized)
                SystemCommands.RestoreWindow(window);

            WindowUtils.TryActivateWindow(window);
        }

        public static void ReactivateMainWindow()
        {
            Invoke(() => Reactivate(MainWindow));
        }

        public static void SetMainWindow(Window window)
        {
            if (window == null)
                return;

            MainWindow = window;
            // Also registers the window as Application.Current.MainWindow, so WPF code reading
            // that property sees the same window.
            Application.Current.MainWindow = window;
        }
    }
}
