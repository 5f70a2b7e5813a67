/*
 * Switches between full and compact windows, each held as a settable Window, and publishes mode
 * changes. It keeps a nullable window state from before compact mode and gives the full window's
 * screen.
 */
using System;
using System.Windows;
using CYTEREN.Utils.Helper;
using CYTEREN.UI.Services.Dialogs.Models;

namespace CYTEREN.UI.Services.Windows
{
    public interface IWindowModeService
    {
        IObservable<WindowMode> WindowModeChanged { get; }
        
        WindowState? WindowStateBeforeCompactMode { get; }

        WindowMode WindowMode { get; set; }

        Window FullWindow { get; set; }

        Window CompactWindow { get; set; }

        void SwitchMode(WindowMode windowMode);

        ScreenHelper GetFullWindowScreen();
    }
}
