// Stands in for ReactiveUI.Events.WPF: the Events() wrappers of the System.Windows.Controls types whose events the UI
// observes (see SystemWindowsEvents.cs).
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls;

public static class EventsMixin
{
    public static ControlEvents Events(this Control item) => new(item);

    public static ScrollViewerEvents Events(this ScrollViewer item) => new(item);

    public static MenuItemEvents Events(this MenuItem item) => new(item);

    public static SelectorEvents Events(this ListBox item) => new(item);

    public static DataGridEvents Events(this DataGrid item) => new(item);
}

public class ControlEvents : FrameworkElementEvents
{
    private readonly Control _data;

    public ControlEvents(Control data) : base(data) => _data = data;

    public IObservable<MouseButtonEventArgs> MouseDoubleClick => Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
        h => (_, e) => h(e), h => _data.MouseDoubleClick += h, h => _data.MouseDoubleClick -= h);

    public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick => Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
        h => (_, e) => h(e), h => _data.PreviewMouseDoubleClick += h, h => _data.PreviewMouseDoubleClick -= h);
}

public class ScrollViewerEvents : ControlEvents
{
    private readonly ScrollViewer _data;

    public ScrollViewerEvents(ScrollViewer data) : base(data) => _data = data;

    public IObservable<ScrollChangedEventArgs> ScrollChanged => Observable.FromEvent<ScrollChangedEventHandler, ScrollChangedEventArgs>(
        h => (_, e) => h(e), h => _data.ScrollChanged += h, h => _data.ScrollChanged -= h);
}

public class MenuItemEvents : ControlEvents
{
    private readonly MenuItem _data;

    public MenuItemEvents(MenuItem data) : base(data) => _data = data;

    public IObservable<RoutedEventArgs> Click => Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
        h => (_, e) => h(e), h => _data.Click += h, h => _data.Click -= h);
}

public class DataGridEvents : SelectorEvents
{
    private readonly DataGrid _data;

    public DataGridEvents(DataGrid data) : base(data) => _data = data;

    public IObservable<DataGridSortingEventArgs> Sorting => Observable.FromEvent<DataGridSortingEventHandler, DataGridSortingEventArgs>(
        h => (_, e) => h(e), h => _data.Sorting += h, h => _data.Sorting -= h);
}
