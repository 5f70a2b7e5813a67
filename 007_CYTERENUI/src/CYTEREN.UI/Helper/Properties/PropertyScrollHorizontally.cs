/*
 * Turns the mouse wheel into horizontal scrolling on a UIElement whose Active property is true. It
 * hooks PreviewMouseWheel and moves the ScrollViewer found by GetVisualDescendent one line left or
 * right.
 */
using CYTEREN.Utils.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CYTEREN.UI.Helper.Properties
{
    public static class PropertyScrollHorizontally
    {
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached
        (
            "Active", typeof(bool), typeof(PropertyScrollHorizontally), new PropertyMetadata(false, OnActiveIsChanged)
        );

        /// <summary>
        /// Setting Active on anything that is not a UIElement throws; true subscribes and false
        /// unsubscribes.
        /// </summary>
        private static void OnActiveIsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement uiElement)
            {
                throw new Exception("Attached property must be used with UIElement.");
            }

            if ((bool)e.NewValue)
            {
                uiElement.PreviewMouseWheel += OnPreviewMouseWheel;
            }
            else
            {
                uiElement.PreviewMouseWheel -= OnPreviewMouseWheel;
            }
        }

        /// <summary>
        /// Only the sign of the delta counts. A negative delta (wheel rolled toward the user) moves
        /// one line right, and any other value, including zero, moves one line left, whatever the
        /// magnitude. The event is marked handled only when a ScrollViewer exists, which stops the
        /// vertical scroll; without one the wheel behaves as usual.
        /// </summary>
        private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs args)
        {
            var scrollViewer = ((DependencyObject)sender).GetVisualDescendent<ScrollViewer>();

            if (scrollViewer == null)
            {
                return;
            }

            if (args.Delta < 0)
            {
                scrollViewer.LineRight();
            }
            else
            {
                scrollViewer.LineLeft();
            }

            args.Handled = true;
        }

        public static bool GetActive(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(ActiveProperty);
        }

        public static void SetActive(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(ActiveProperty, value);
        }
    }
}
