// Stands in for ReactiveUI.Events.WPF: control.Events().X returns event X as an IObservable of its event args.
// As there, the Events() extension of a type sits in that type's namespace (this file: System.Windows), and the
// events classes derive from each other as the controls do. Only the events that the UI observes are here.
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace System.Windows;

public static class EventsMixin
{
    public static UIElementEvents Events(this UIElement item) => new(item);

    public static FrameworkElementEvents Events(this FrameworkElement item) => new(item);

    public static WindowEvents Events(this Window item) => new(item);
}

public class UIElementEvents
{
    private readonly UIElement _data;

    public UIElementEvents(UIElement data) => _data = data;

    public IObservable<KeyEventArgs> KeyDown => Observable.FromEvent<KeyEventHandler, KeyEventArgs>(
        h => (_, e) => h(e), h => _data.KeyDown += h, h => _data.KeyDown -= h);

    public IObservable<KeyEventArgs> KeyUp => Observable.FromEvent<KeyEventHandler, KeyEventArgs>(
        h => (_, e) => h(e), h => _data.KeyUp += h, h => _data.KeyUp -= h);

    public IObservable<KeyEventArgs> PreviewKeyDown => Observable.FromEvent<KeyEventHandler, KeyEventArgs>(
        h => (_, e) => h(e), h => _data.PreviewKeyDown += h, h => _data.PreviewKeyDown -= h);

    public IObservable<KeyEventArgs> PreviewKeyUp => Observable.FromEvent<KeyEventHandler, KeyEventArgs>(
        h => (_, e) => h(e), h => _data.PreviewKeyUp += h, h => _data.PreviewKeyUp -= h);

    public IObservable<MouseEventArgs> MouseEnter => Observable.FromEvent<MouseEventHandler, MouseEventArgs>(
        h => (_, e) => h(e), h => _data.MouseEnter += h, h => _data.MouseEnter -= h);

    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown => Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
        h => (_, e) => h(e), h => _data.MouseLeftButtonDown += h, h => _data.MouseLeftButtonDown -= h);

    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp => Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
        h => (_, e) => h(e), h => _data.MouseLeftButtonUp += h, h => _data.MouseLeftButtonUp -= h);

    public IObservable<MouseWheelEventArgs> MouseWheel => Observable.FromEvent<MouseWheelEventHandler, MouseWheelEventArgs>(
        h => (_, e) => h(e), h => _data.MouseWheel += h, h => _data.MouseWheel -= h);

    public IObservable<MouseButtonEventArgs> PreviewMouseDown => Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
        h => (_, e) => h(e), h => _data.PreviewMouseDown += h, h => _data.PreviewMouseDown -= h);

    public IObservable<MouseButtonEventArgs> PreviewMouseUp => Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
        h => (_, e) => h(e), h => _data.PreviewMouseUp += h, h => _data.PreviewMouseUp -= h);

    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp => Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
        h => (_, e) => h(e), h => _data.PreviewMouseLeftButtonUp += h, h => _data.PreviewMouseLeftButtonUp -= h);

    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown => Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
        h => (_, e) => h(e), h => _data.PreviewMouseRightButtonDown += h, h => _data.PreviewMouseRightButtonDown -= h);

    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged => Observable.FromEvent<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
        h => (_, e) => h(e), h => _data.IsVisibleChanged += h, h => _data.IsVisibleChanged -= h);

    public IObservable<EventArgs> LayoutUpdated => Observable.FromEvent<EventHandler, EventArgs>(
        h => (_, e) => h(e), h => _data.LayoutUpdated += h, h => _data.LayoutUpdated -= h);
}

public class FrameworkElementEvents : UIElementEvents
{
    private readonly FrameworkElement _data;

    public FrameworkElementEvents(FrameworkElement data) : base(data) => _data = data;

    public IObservable<ContextMenuEventArgs> ContextMenuOpening => Observable.FromEvent<ContextMenuEventHandler, ContextMenuEventArgs>(
        h => (_, e) => h(e), h => _data.ContextMenuOpening += h, h => _data.ContextMenuOpening -= h);

    public IObservable<ToolTipEventArgs> ToolTipOpening => Observable.FromEvent<ToolTipEventHandler, ToolTipEventArgs>(
        h => (_, e) => h(e), h => _data.ToolTipOpening += h, h => _data.ToolTipOpening -= h);
}

public class WindowEvents : ControlEvents
{
    private readonly Window _data;

    public WindowEvents(Window data) : base(data) => _data = data;

    public IObservable<EventArgs> Activated => Observable.FromEvent<EventHandler, EventArgs>(
        h => (_, e) => h(e), h => _data.Activated += h, h => _data.Activated -= h);

    public IObservable<EventArgs> Deactivated => Observable.FromEvent<EventHandler, EventArgs>(
        h => (_, e) => h(e), h => _data.Deactivated += h, h => _data.Deactivated -= h);

    public IObservable<CancelEventArgs> Closing => Observable.FromEvent<CancelEventHandler, CancelEventArgs>(
        h => (_, e) => h(e), h => _data.Closing += h, h => _data.Closing -= h);

    public IObservable<EventArgs> StateChanged => Observable.FromEvent<EventHandler, EventArgs>(
        h => (_, e) => h(e), h => _data.StateChanged += h, h => _data.StateChanged -= h);

    public IObservable<EventArgs> LocationChanged => Observable.FromEvent<EventHandler, EventArgs>(
        h => (_, e) => h(e), h => _data.LocationChanged += h, h => _data.LocationChanged -= h);
}
