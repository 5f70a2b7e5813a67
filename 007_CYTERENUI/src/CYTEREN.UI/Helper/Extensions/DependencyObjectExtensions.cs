/*
 * Static helpers that walk the WPF visual tree through VisualTreeHelper. They climb to the nearest
 * ancestor of a type, find the first or every descendant of a type in depth-first order, read the
 * first child, and detach an element from its container. The searches recurse one level per call,
 * so recursion depth follows the depth of the tree. A null start gives null or an empty sequence
 * instead of throwing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CYTEREN.UI.Helper.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Only ancestors are tested, never the child itself. Each call moves one level up, and
        /// once the root is passed GetParent yields null, which the next call's null check turns
        /// into a null result.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            if (child == null) 
                return null;

            var parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject is T typedParent) 
                return typedParent;

            return parentObject.FindVisualParent<T>();
        }

        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            // The search is depth-first: a child's whole subtree is searched before its next
            // sibling, and the starting element itself is never matched.
            for (int i = 0; i < childrenCount; i++)
            {
                var childElement = VisualTreeHelper.GetChild(parent, i);
                var attachedChildElement = childElement as T ?? childElement.FindVisualChild<T>();
                if (attachedChildElement != null)
                {
                    return attachedChildElement;
                }
            }

            return null;
        }

        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) 
                yield break;

            // Unlike FindVisualChild, this yields the starting element first when it matches.
            // Results stream lazily in pre-order as the caller enumerates.
            if (parent is T) 
                yield return (T) parent;

            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childCount; i++)
            {
                var childElement = VisualTreeHelper.GetChild(parent, i);
                foreach (var child in childElement.FindVisualChildren<T>())
                {
                    yield return child;
                }
            }
        }

        public static object GetFirstVisualChild(this DependencyObject parent)
        {
            if (parent == null) 
                return null;

            return VisualTreeHelper.GetChildrenCount(parent) > 0
                   ? VisualTreeHelper.GetChild(parent, 0)
                   : null;
        }

        public static DataGridRow GetDataGridRow( this DependencyObject dependencyObject )
        {
            // Climbs from any element inside a row, such as a cell's content, to the nearest
            // enclosing DataGridRow, or returns null outside a grid.
            return dependencyObject.FindVisualParent<DataGridRow>();
        }

        public static void RemoveChild( this DependencyObject parent, UIElement child )
        {
            // Only these four container kinds are handled; any other parent, or a child the parent
            // does not hold, leaves the tree unchanged. A Decorator is matched by reference, while
            // the content holders use Equals.
            switch (parent)
            {
                case Panel panelParent:
                    panelParent.Children.Remove(child);
                    break;
                case Decorator decoratorParent:
                    if (decoratorParent.Child == child)
                        decoratorParent.Child = null;
                    break;
                case ContentPresenter cpParent:
                    if(Equals(cpParent.Content, child))
                        cpParent.Content = null;
                    break;
                case ContentControl ccParent:
                    if (Equals(ccParent.Content, child))
                        ccParent.Content = null;
                    break;
            }
        }
    }
}
