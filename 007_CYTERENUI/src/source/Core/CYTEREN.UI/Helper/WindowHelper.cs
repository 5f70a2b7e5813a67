using System;
using System.Windows;
using CYTEREN.UI.Views.Dialogs.Base;
using CYTEREN.Utils;
using static CYTEREN.Utils.DispatcherHelper;

namespace CYTEREN.UI.Helper
{
    public static class WindowHelper
    {
        public static Window MainWindow { get; private set; }

        public static IntPtr MainWindowHandle => Invoke(() => (MainWindow as IDialogView)?.InteropHelper.Value.Handle) ?? IntPtr.Zero;

        public static Screen MainWindowScreen => MainWindowHandle != IntPtr.Zero ? Screen.FromHandle(MainWindowHandle) : Screen.PrimaryScreen;


        // -------------------

        public static void Reactivate(Window window)
        {
            if (window == null)
                return;

            if (!window.IsVisible)
                window.Show();

            if (window.WindowState == WindowState.Minimized)
                SystemCommands.RestoreWindow(window);

            NativeUtils.TryActivateWindow(window);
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
            Application.Current.MainWindow = window;
        }
    }
}
