// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CYTEREN.Utils.Extensions;

public static class VisualTreeExtensions
{
    /// <summary>The nearest ancestor of type <typeparamref name="T"/> (that fulfils <paramref name="predicate"/>) in the visual tree; null if none.</summary>
    public static T GetVisualAncestor<T>(this DependencyObject element, Func<T, bool> predicate = null) where T : DependencyObject
    {
        var parent = GetParent(element);
        while (parent != null)
        {
            if (parent is T ancestor && (predicate == null || predicate(ancestor)))
            {
                return ancestor;
            }

            parent = GetParent(parent);
        }

        return null;
    }

    /// <summary>The first descendant of type <typeparamref name="T"/> in the visual tree (breadth first); null if none.</summary>
    public static T GetVisualDescendent<T>(this DependencyObject element) where T : DependencyObject
    {
        if (element is FrameworkElement { IsLoaded: false } frameworkElement)
        {
            frameworkElement.ApplyTemplate();
        }

        var pending = new Queue<DependencyObject>();
        pending.Enqueue(element);
        while (pending.Count > 0)
        {
            var current = pending.Dequeue();
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
            {
                var child = VisualTreeHelper.GetChild(current, i);
                if (child is T descendant)
                {
                    return descendant;
                }

                pending.Enqueue(child);
            }
        }

        return null;
    }

    /// <summary>Takes the element out of its nearest ancestor of type <typeparamref name="T"/> (content control or panel), so that it can be placed elsewhere.</summary>
    public static void DisconnectFromAncestor<T>(this UIElement element) where T : DependencyObject
    {
        var ancestor = element.GetVisualAncestor<T>() ?? LogicalTreeHelper.GetParent(element) as T;
        switch (ancestor)
        {
            case ContentControl contentControl when ReferenceEquals(contentControl.Content, element):
                contentControl.Content = null;
                break;
            case ContentPresenter contentPresenter when ReferenceEquals(contentPresenter.Content, element):
                contentPresenter.Content = null;
                break;
            case Panel panel:
                panel.Children.Remove(element);
                break;
            case Decorator decorator when ReferenceEquals(decorator.Child, element):
                decorator.Child = null;
                break;
        }
    }

    /// <summary>Gives the element the keyboard focus; <paramref name="forceActivate"/> first activates its window.</summary>
    public static void SetFocus(this FrameworkElement element, bool forceActivate = false)
    {
        if (element == null)
        {
            return;
        }

        if (forceActivate)
        {
            (element as Window ?? Window.GetWindow(element))?.Activate();
        }

        var target = element is ListBox { SelectedItem: not null } listBox
            ? listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as IInputElement ?? listBox
            : element;
        target.Focus();
        Keyboard.Focus(target);
    }

    public static object GetSelectedItem(this ListBox listBox)
    {
        return listBox?.SelectedItem;
    }

    private static DependencyObject GetParent(DependencyObject element)
    {
        return element is Visual or System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element)
            : LogicalTreeHelper.GetParent(element);
    }
}
