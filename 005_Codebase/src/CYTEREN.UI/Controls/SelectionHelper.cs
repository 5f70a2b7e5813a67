/*
 * Attaches to a WPF Selector and turns keyboard and mouse input into Submit, Cancel and
 * SelectionChanged notifications for an owner. Mouse input comes through preview handlers
 * subscribed in the constructor and removed in Dispose, while keyboard input arrives only when the
 * owner forwards key-down events to HandleKeyDown. Up and Down cycle the selection through -1,
 * meaning no selection. For mouse-down and mouse-up, both the closePopup flag passed with Submit
 * and the Handled flag come from IsEventHandled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace CYTEREN.UI.Controls;

public class SelectionHelper : IDisposable
{
    /// <summary>
    /// Not owned by this class; Dispose only detaches handlers and leaves the selector itself
    /// alone.
    /// </summary>
    private readonly Selector _selector;

    public delegate void SubmitEventHandler(EventCause eventCause, bool closePopup);
    public event SubmitEventHandler? Submit;

    public delegate void CancelEventHandler(EventCause eventCause);
    public event CancelEventHandler? Cancel;

    public delegate void SelectionChangedEventHandler();
    public event SelectionChangedEventHandler? SelectionChanged;

    public SelectionHelper(Selector selector)
    {
        _selector = selector;
        _selector.PreviewMouseDown += OnSelectorPreviewMouseDown;
        _selector.PreviewMouseUp += OnSelectorPreviewMouseUp;
        _selector.PreviewMouseDoubleClick += OnSelectorPreviewMouseDoubleClick;
    }

    public void HandleKeyDown(KeyEventArgs e)
    {
        // Only these five keys are marked handled; any other key returns early and keeps routing.
        // Enter and Tab always ask for the popup to close.
        switch (e.Key)
        {
            case Key.Enter:
                Submit?.Invoke(EventCause.EnterPressed, true);
                break;
            case Key.Tab:
                Submit?.Invoke(EventCause.TabPressed, true);
                break;
            case Key.Down:
                IncrementSelection();
                break;
            case Key.Up:
                DecrementSelection();
                break;
            case Key.Escape:
                Cancel?.Invoke(EventCause.EscapePressed);
                break;
            default:
                return;
        }

        e.Handled = true;
    }

    private void OnSelectorPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if ((e.OriginalSource as FrameworkElement)?.DataContext == null)
        {
            // Ignore mouse input that happens outside of _selector items.
            return;
        }

        // The DataContext must be one of the selector's items. Elements that merely inherit some
        // other DataContext, such as the selector's own, are skipped.
        if (!_selector.Items.Contains(((FrameworkElement)e.OriginalSource).DataContext))
        {
            return;
        }

        // A right-click on an item selects it, submits with closePopup true and marks the event
        // handled. A left-click selects and submits with false, leaving normal processing to
        // continue.
        bool isEventHandled = IsEventHandled(e.OriginalSource, e.ChangedButton);

        _selector.SelectedItem = ((FrameworkElement)e.OriginalSource).DataContext;
        Submit?.Invoke(EventCause.ItemClicked, isEventHandled);

        e.Handled = isEventHandled;
    }

    private void OnSelectorPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        // Unlike mouse-down, there is no item check here, so any mouse-up inside the selector
        // raises Submit.
        bool isEventHandled = IsEventHandled(e.OriginalSource, e.ChangedButton);

        Submit?.Invoke(EventCause.MouseUp, isEventHandled);

        e.Handled = isEventHandled;
    }

    private void OnSelectorPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if ((e.OriginalSource as FrameworkElement)?.DataContext == null)
        {
            // Ignore mouse input that happens outside of _selector items.
            return;
        }

        if (!_selector.Items.Contains(((FrameworkElement)e.OriginalSource).DataContext))
        {
            return;
        }

        bool isEventHandled = IsEventHandled(e.OriginalSource, e.ChangedButton);

        // closePopup is always true for a double-click, whatever the button, while Handled still
        // follows IsEventHandled.
        Submit?.Invoke(EventCause.ItemDoubleClicked, true);

        e.Handled = isEventHandled;
    }

    private bool IsEventHandled(object source, MouseButton mouseButton)
    {
        // Returns true only for the right or extra buttons when the source is not exactly a Button
        // or RepeatButton and its visual parent is not a Button. The type tests use exact
        // equality, so subclasses such as ToggleButton do not match.
        if (mouseButton == MouseButton.Middle)
        {
            return false;
        }

        if (mouseButton == MouseButton.Left)
        {
            // We do not handle the mouse button events of the left button.
            return false;
        }

        if (source.GetType() == typeof(Button))
        {
            // A button is clicked. Its click event may be called later. Ignore this event.
            return false;
        }

        if (source.GetType() == typeof(RepeatButton))
        {
            // A repeat button is clicked. Its events may be called later. Ignore these.
            return false;
        }

        if (VisualTreeHelper.GetParent((DependencyObject)source) is Button)
        {
            // A mouse button up event may be called later on the underlying button. Ignore this event.
            return false;
        }

        return true;
    }

    private void IncrementSelection()
    {
        // From the last item the index wraps to -1. With three items, 2 becomes -1 and -1 becomes
        // 0. With no items, -1 equals Count - 1 and stays -1.
        if (_selector.SelectedIndex == _selector.Items.Count - 1)
        {
            _selector.SelectedIndex = -1;
        }
        else
        {
            ++_selector.SelectedIndex;
        }

        // Raised even when the index did not actually change, as with an empty list.
        SelectionChanged?.Invoke();
    }

    private void DecrementSelection()
    {
        // From -1 the index wraps to the last item. With three items, -1 becomes 2 and 0 becomes
        // -1.
        if (_selector.SelectedIndex == -1)
        {
            _selector.SelectedIndex = _selector.Items.Count - 1;
        }
        else
        {
            --_selector.SelectedIndex;
        }

        SelectionChanged?.Invoke();
    }

    public void Dispose()
    {
        // Unsubscribes the same three handlers the constructor attached, so the selector no longer
        // calls into this instance.
        _selector.PreviewMouseDown -= OnSelectorPreviewMouseDown;
        _selector.PreviewMouseUp -= OnSelectorPreviewMouseUp;
        _selector.PreviewMouseDoubleClick -= OnSelectorPreviewMouseDoubleClick;
    }
}
