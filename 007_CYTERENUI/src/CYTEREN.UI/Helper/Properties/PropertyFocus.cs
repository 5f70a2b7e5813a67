/*
 * Lets a binding move keyboard focus: when IsFocused changes to true on a FrameworkElement, it
 * calls the SetFocus extension with true. Changing it to false does nothing. Because the callback
 * fires only on a change, focusing again needs the value to go false and then true.
 */
using CYTEREN.Utils.Extensions;
using System.Windows;

namespace CYTEREN.UI.Helper.Properties
{
    public static class PropertyFocus
    {
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached
        (
            "IsFocused", typeof(bool), typeof(PropertyFocus), new PropertyMetadata(false, OnIsFocusedChanged)
        );

        public static bool GetIsFocused(DependencyObject d)
        {
            return (bool)d.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject d, bool value)
        {
            d.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var isFocused = (bool)e.NewValue;

            if (d is not FrameworkElement fe)
            {
                return;
            }
            if (isFocused)
            {
                fe.SetFocus(true);
            }
        }
    }
}
