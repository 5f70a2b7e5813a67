/*
 * Code-behind for a window style's caption buttons: each click handler finds the window hosting
 * the clicked element, then closes it, minimizes it, or toggles it between maximized and normal,
 * swallowing any exception.
 */
using System.Windows;

namespace CYTEREN.UI.Resources.Controls;

public partial class WindowStyles : ResourceDictionary
{
    private void OnButtonCloseClicked(object sender, RoutedEventArgs e)
    {
        if (e.Source is null)
        {
            return;
        }

        try
        {
            // The cast throws if the source is not a FrameworkElement, and a null window from
            // GetWindow makes the helper throw; the empty catch turns both into a no-op.
            CloseWindow(Window.GetWindow((FrameworkElement)e.Source));
        }
        catch
        {
            // ignored
        }
    }

    private void OnButtonRestoreClicked(object sender, RoutedEventArgs e)
    {
        if (e.Source is null)
        {
            return;
        }

        try
        {
            MaximizeRestore(Window.GetWindow((FrameworkElement)e.Source));
        }
        catch
        {
            // ignored
        }
    }

    private void OnButtonMinimizeClicked(object sender, RoutedEventArgs e)
    {
        if (e.Source is null)
        {
            return;
        }

        try
        {
            MinimizeWindow(Window.GetWindow((FrameworkElement)e.Source));
        }
        catch
        {
            // ignored
        }
    }

    private void CloseWindow(Window window)
    {
        window.Close();
    }

    private void MaximizeRestore(Window window)
    {
        // A minimized window matches neither branch, so this leaves it unchanged.
        if (window.WindowState == WindowState.Maximized)
        {
            window.WindowState = WindowState.Normal;
        }
        else if (window.WindowState == WindowState.Normal)
        {
            window.WindowState = WindowState.Maximized;
        }
    }

    private void MinimizeWindow(Window window)
    {
        window.WindowState = WindowState.Minimized;
    }
}
