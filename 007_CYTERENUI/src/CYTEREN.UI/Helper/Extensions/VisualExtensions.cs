using System.Windows.Controls;
using System.Windows.Media;

namespace CYTEREN.UI.Helper.Extensions
{
    public static class VisualExtensions
    {
        /// <summary>The DPI of the monitor the visual is shown on.</summary>
        public static double GetDpi(this Visual visual)
        {
            // Only the horizontal value is returned, for example 144 at 150 % scaling.
            return VisualTreeHelper.GetDpi(visual).PixelsPerInchX;
        }

        /// <summary>Selects the row, or deselects it if it is selected (not when <paramref name="selectOnly"/>), and gives it the focus.</summary>
        public static void SelectOrDeselectRow(this DataGridRow dataGridRow, bool selectOnly = false)
        {
            dataGridRow.IsSelected = selectOnly || !dataGridRow.IsSelected;
            // Focus moves to the row even when it was just deselected.
            dataGridRow.Focus();
        }
    }
}
