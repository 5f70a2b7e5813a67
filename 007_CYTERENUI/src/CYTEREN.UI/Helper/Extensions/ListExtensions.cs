using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace CYTEREN.UI.Helper.Extensions
{
    public static class ListExtensions
    {
        /// <summary>The first item of type <typeparamref name="T"/> in <paramref name="items"/>, or the default.</summary>
        public static T FirstOrDefault<T>(this IList items)
        {
            // Items of other types and nulls are skipped.
            return items.OfType<T>().FirstOrDefault();
        }

        /// <summary>Passes a mouse wheel turn that the inner scroll viewer did not use on to the scroll viewer around it.</summary>
        public static void TryScrollWithParent(this MouseWheelEventArgs e)
        {
            // A handled turn was already used by an inner control.
            if (e.Handled || e.Source is not DependencyObject source)
            {
                return;
            }

            var parent = VisualTreeHelper.GetParent(source);

            // Starts at the source's parent, so a source that is itself a ScrollViewer is skipped
            // and the next one up is used.
            while (parent != null && parent is not ScrollViewer)
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            if (parent is ScrollViewer scrollViewer)
            {
                // Delta is positive when the wheel turns away from the user. One notch of 120
                // moves the offset up by 120 units.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
                e.Handled = true;
            }
        }

        /// <summary>Scrolls the row that shows <paramref name="item"/> into view once the rows are laid out (a jump list's target).</summary>
        public static void BringItemIntoView(this ItemsControl itemsControl, object item)
        {
            // Loaded priority waits until layout has created the containers. If no container
            // exists for the item even then, nothing scrolls.
            itemsControl.Dispatcher.BeginInvoke(
                () => (itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement)?.BringIntoView(),
                DispatcherPriority.Loaded);
        }
    }
}
