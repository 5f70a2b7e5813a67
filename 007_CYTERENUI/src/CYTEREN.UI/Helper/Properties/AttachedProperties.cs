/*
 * Declares reusable WPF attached properties for XAML. Collapse, Hidden and ShowSeparator are plain
 * boolean flags with no change callback, so they take effect only where styles or templates read
 * them. SelectItemOnMouseUp rewires a Selector so a left click selects on release rather than on
 * press. The preview handler swallows the press, and the MouseUp handler finds the item container
 * under the pointer and sets SelectedIndex.
 */
using CYTEREN.Utils.Extensions;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace CYTEREN.UI.Helper.Properties
{
    public static class AttachedProperties
    {
        #region Collapse

        public static readonly DependencyProperty CollapseProperty = DependencyProperty.RegisterAttached
        (
            "Collapse", typeof(bool), typeof(AttachedProperties), new FrameworkPropertyMetadata(false)
        );

        public static bool GetCollapse(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(CollapseProperty);
        }

        public static void SetCollapse(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(CollapseProperty, value);
        }

        #endregion // Collapse

        #region Hidden

        public static readonly DependencyProperty HiddenProperty = DependencyProperty.RegisterAttached
        (
            "Hidden", typeof(bool), typeof(AttachedProperties), new FrameworkPropertyMetadata(false)
        );

        public static bool GetHidden(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(HiddenProperty);
        }

        public static void SetHidden(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(HiddenProperty, value);
        }

        #endregion // Hidden

        #region SelectItemOnMouseUp

        public static readonly DependencyProperty SelectItemOnMouseUpProperty = DependencyProperty.RegisterAttached
        (
            "SelectItemOnMouseUp",
            typeof(bool),
            typeof(AttachedProperties),
            new FrameworkPropertyMetadata(false, OnSelectItemOnMouseUpChanged)
        );

        public static bool GetSelectItemOnMouseUp(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(SelectItemOnMouseUpProperty);
        }

        public static void SetSelectItemOnMouseUp(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(SelectItemOnMouseUpProperty, value);
        }

        /// <summary>
        /// Both handlers are detached first, so setting true again never adds a second
        /// subscription, and any value other than true leaves none. Targets that are not a Selector
        /// are ignored.
        /// </summary>
        private static void OnSelectItemOnMouseUpChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Selector selector)
            {
                return;
            }

            selector.PreviewMouseDown -= OnSelectorPreviewMouseDown;
            selector.MouseUp -= OnSelectorMouseUp;

            if (!Equals(e.NewValue, true))
            {
                return;
            }

            selector.PreviewMouseDown += OnSelectorPreviewMouseDown;
            selector.MouseUp += OnSelectorMouseUp;
        }

        /// <summary>
        /// Marks a left press handled so the selector's normal press-time selection does not run. A
        /// press inside a Button, found through GetVisualAncestor, returns untouched so the button
        /// still gets the click. For other mouse buttons Handled is set to false.
        /// </summary>
        private static void OnSelectorPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var originalSource = (DependencyObject)e.OriginalSource;
            var button = originalSource.GetVisualAncestor<System.Windows.Controls.Button>();
            if (button != null)
            {
                return;
            }

            e.Handled = e.ChangedButton == MouseButton.Left;
        }

        /// <summary>
        /// Only a left release over a Visual counts. ContainerFromElement maps the clicked visual
        /// to the item container holding it, and IndexFromContainer gives -1 for anything that is
        /// not one of this selector's containers, which is ignored. Example: releasing over text
        /// inside the third item gives index 2 and selects it.
        /// </summary>
        private static void OnSelectorMouseUp(object sender, MouseButtonEventArgs e)
        {
            var selector = (Selector)sender;

            if (e.ChangedButton != MouseButton.Left || e.OriginalSource is not Visual visual)
            {
                return;
            }

            var visualContainer = selector.ContainerFromElement(visual);

            if (visualContainer == null)
            {
                return;
            }

            var index = selector.ItemContainerGenerator.IndexFromContainer(visualContainer);
            if (index < 0)
            {
                return;
            }

            selector.SelectedIndex = index;
        }

        #endregion // SelectItemOnMouseUp

        #region ShowSeparator

        public static readonly DependencyProperty ShowSeparatorProperty = DependencyProperty.RegisterAttached
        (
            "ShowSeparator", typeof(bool), typeof(AttachedProperties), new FrameworkPropertyMetadata(false)
        );

        public static bool GetShowSeparator(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(ShowSeparatorProperty);
        }

        public static void SetShowSeparator(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(ShowSeparatorProperty, value);
        }

        #endregion // ShowSeparator
    }
}
