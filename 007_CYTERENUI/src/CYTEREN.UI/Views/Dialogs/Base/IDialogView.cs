/*
 * Window-like contract that lets code show, position, hide and close dialogs. It also reaches the
 * native handle through a lazily created WindowInteropHelper.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ReactiveUI;

namespace CYTEREN.UI.Views.Dialogs.Base;

public interface IDialogView : IViewFor
{
    /// <summary>
    /// Lazy defers creating the helper until its first use.
    /// </summary>
    Lazy<WindowInteropHelper> InteropHelper { get; }

    Window Owner { get; set; }

    WindowState WindowState { get; set; }

    WindowStartupLocation WindowStartupLocation { get; set; }

    double Left { get; set; }

    double Top { get; set; }

    Rect RestoreBounds { get; }

    bool IsActive { get; }

    void Show();

    bool? ShowDialog();

    void Close();

    void Hide();
}
