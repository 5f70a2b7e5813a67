/*
 * Links WPF windows to native handling: it reactivates a window or the main window asynchronously,
 * reports whether the app is active, and adds or removes HwndSource hooks whose handlers take
 * CommandLineArgs.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using CYTEREN.Utils.CommandLine;

namespace CYTEREN.UI.Services.Windows
{
    public interface IWindowInteropService
    {
        Task ReactivateAsync(Window window);

        Task ReactivateMainAsync();

        bool IsApplicationActivated();

        void AddHwndHook(HwndSource hWndSource, Func<CommandLineArgs, bool> hWndHandler);

        void RemoveHwndHook(HwndSource hWndSource, Func<CommandLineArgs, bool> hWndHandler);
    }
}
