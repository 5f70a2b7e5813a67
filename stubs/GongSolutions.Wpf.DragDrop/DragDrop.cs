// Stands in for gong-wpf-dragdrop's attached properties DragDrop.IsDragSource, DragDrop.IsDropTarget and
// DragDrop.DropHandler on an ItemsControl: an item dragged from a drag source is offered to the drop handler
// (DefaultDropHandler where none is set) of the drop target under the mouse, with the index it would be inserted at.
// A drop target whose items cannot take the dragged item leaves the drag to the drop target around it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop;

public static class DragDrop
{
    public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
        "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

    public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
        "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

    public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
        "DropHandler", typeof(IDropTarget), typeof(DragDrop));

    private static readonly string DataFormat = typeof(DragInfo).FullName;
    private static readonly IDropTarget DefaultHandler = new DefaultDropHandler();

    // The innermost drag source under the mouse when the left button went down (tunnelling events reach it last).
    private static DragInfo _pendingDrag;

    public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

    public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

    public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

    public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

    public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

    public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

    private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Setting IsDragSource on an element that is not an ItemsControl throws an
        // InvalidCastException in this stub, unlike the library, which also takes other UI
        // elements as drag sources.
        var itemsControl = (ItemsControl)d;
        itemsControl.PreviewMouseLeftButtonDown -= OnMouseDown;
        itemsControl.PreviewMouseMove -= OnMouseMove;
        if ((bool)e.NewValue)
        {
            itemsControl.PreviewMouseLeftButtonDown += OnMouseDown;
            itemsControl.PreviewMouseMove += OnMouseMove;
        }
    }

    private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var itemsControl = (ItemsControl)d;
        itemsControl.AllowDrop = (bool)e.NewValue;
        itemsControl.DragOver -= OnDragOver;
        itemsControl.Drop -= OnDrop;
        if ((bool)e.NewValue)
        {
            itemsControl.DragOver += OnDragOver;
            itemsControl.Drop += OnDrop;
        }
    }

    private static void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        var itemsControl = (ItemsControl)sender;
        var container = ItemsControl.ContainerFromElement(itemsControl, (DependencyObject)e.OriginalSource);
        if (container is not null && !IsInTextBox((DependencyObject)e.OriginalSource, container))
        {
            // Only the one item under the mouse is dragged in this stub; the library drags all
            // selected items of a list that allows multiple selection.
            _pendingDrag = new DragInfo
            {
                SourceItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container),
                SourceCollection = itemsControl.ItemsSource,
                VisualSource = itemsControl,
                StartPosition = e.GetPosition(itemsControl),
            };
        }
    }

    // A press in a text box of an item selects text there and starts no drag.
    private static bool IsInTextBox(DependencyObject element, DependencyObject container)
    {
        for (var current = element; current is not null && current != container; current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
        {
            if (current is TextBoxBase)
            {
                return true;
            }
        }

        return false;
    }

    private static void OnMouseMove(object sender, MouseEventArgs e)
    {
        var drag = _pendingDrag;
        if (drag is null || drag.VisualSource != sender)
        {
            return;
        }

        if (e.LeftButton != MouseButtonState.Pressed)
        {
            _pendingDrag = null;
            return;
        }

        var moved = e.GetPosition(drag.VisualSource) - drag.StartPosition;
        if (Math.Abs(moved.X) >= SystemParameters.MinimumHorizontalDragDistance
            || Math.Abs(moved.Y) >= SystemParameters.MinimumVerticalDragDistance)
        {
            _pendingDrag = null;
            System.Windows.DragDrop.DoDragDrop(drag.VisualSource, new DataObject(DataFormat, drag), DragDropEffects.Move);
        }
    }

    private static void OnDragOver(object sender, DragEventArgs e)
    {
        if (CreateDropInfo((ItemsControl)sender, e) is { } dropInfo)
        {
            HandlerOf(dropInfo).DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }
    }

    private static void OnDrop(object sender, DragEventArgs e)
    {
        if (CreateDropInfo((ItemsControl)sender, e) is { } dropInfo)
        {
            HandlerOf(dropInfo).Drop(dropInfo);
            e.Handled = true;
        }
    }

    private static IDropTarget HandlerOf(IDropInfo dropInfo) => GetDropHandler(dropInfo.VisualTarget) ?? DefaultHandler;

    private static DropInfo CreateDropInfo(ItemsControl itemsControl, DragEventArgs e)
    {
        if (e.Data.GetData(DataFormat) is not DragInfo drag || !Accepts(itemsControl.ItemsSource, drag.SourceItem))
        {
            return null;
        }

        var container = ItemsControl.ContainerFromElement(itemsControl, (DependencyObject)e.OriginalSource) as FrameworkElement;
        var insertIndex = itemsControl.Items.Count;
        if (container is not null)
        {
            insertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
            // Before or after is judged only by height, as for a vertical list; the library also
            // uses the width of items in a horizontal panel.
            if (e.GetPosition(container).Y > container.ActualHeight / 2)
            {
                insertIndex++;
            }
        }

        return new DropInfo
        {
            Data = drag.SourceItem,
            DragInfo = drag,
            TargetCollection = itemsControl.ItemsSource,
            VisualTarget = itemsControl,
            InsertIndex = insertIndex,
        };
    }

    // Whether the items of the collection can be of the dragged item's type.
    private static bool Accepts(IEnumerable collection, object item)
    {
        var itemTypes = collection?.GetType().GetInterfaces()
            .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            .Select(i => i.GetGenericArguments()[0])
            .ToList();
        return collection is not null && (itemTypes.Count == 0 || itemTypes.Any(type => type.IsInstanceOfType(item)));
    }
}
