/*
 * Carries a window close's CancelEventArgs together with the window's bounds, state, restore
 * bounds and DPI as one value.
 */
using System.ComponentModel;
using System.Windows;

namespace CYTEREN.UI.Models
{
    public struct WindowCloseParams
    {
        public CancelEventArgs EventArgs { get; set; }

        public Rect WindowBounds { get; set; }

        public WindowState WindowState { get; set; }

        public Rect RestoreBounds { get; set; }

        public double Dpi { get; set; }
    }
}
