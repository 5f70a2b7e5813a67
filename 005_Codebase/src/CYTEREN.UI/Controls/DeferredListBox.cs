using System.Windows.Controls;
using System.Windows.Input;

namespace CYTEREN.UI.Controls;

/// <summary>
/// A list box that selects an item when the mouse button is released on it, not when it is pressed,
/// so that an item can be dragged without being selected.
/// </summary>
public class DeferredListBox : ListBox
{
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // Handling the press of an unselected item stops the base from selecting it. Focus is set
        // by hand because the handled press no longer focuses the list.
        if (ItemsControl.ContainerFromElement(this, (System.Windows.DependencyObject)e.OriginalSource) is ListBoxItem { IsSelected: false })
        {
            e.Handled = true;
            Focus();
            return;
        }

        base.OnPreviewMouseLeftButtonDown(e);
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        if (ItemsControl.ContainerFromElement(this, (System.Windows.DependencyObject)e.OriginalSource) is ListBoxItem { IsSelected: false } item)
        {
            // A selected item goes to the base unchanged.
            SelectedItem = ItemContainerGenerator.ItemFromContainer(item);
        }

        base.OnPreviewMouseLeftButtonUp(e);
    }
}
