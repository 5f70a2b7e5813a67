using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Helper.Extensions
{
    public static class EventExtensions
    {
        /// <summary>True when the scroll viewer shows its end (within <paramref name="offset"/> units of it): time to load more entries.</summary>
        public static bool IsThumbAtBottom(this ScrollChangedEventArgs e, int offset = 0)
        {
            // An extent of 0 means nothing is laid out yet, which would otherwise count as the
            // end. For example, with extent 1000, viewport 300 and offset 20, this is true once
            // VerticalOffset ≥ 680.
            return e.ExtentHeight > 0 && e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight - offset;
        }

        /// <summary>As <see cref="IsThumbAtBottom(ScrollChangedEventArgs, int)"/>, and only while <paramref name="element"/> (if given) is shown.</summary>
        public static bool IsThumbAtBottom(this ScrollChangedEventArgs e, FrameworkElement element, int offset)
        {
            return (element == null || element.IsVisible) && e.IsThumbAtBottom(offset);
        }

        /// <summary>Keeps only the items this change selected: in a list box that allows more than one selection the items selected before are deselected.</summary>
        public static void DeselectLastItems(this SelectionChangedEventArgs e)
        {
            if (e.OriginalSource is not ListBox listBox || listBox.SelectionMode == SelectionMode.Single)
            {
                return;
            }

            // ToList copies the items first, because the loop removes from the collection the
            // query reads.
            foreach (var item in listBox.SelectedItems.Cast<object>().Except(e.AddedItems.Cast<object>()).ToList())
            {
                listBox.SelectedItems.Remove(item);
            }
        }
    }
}
