// Stands in for ReactiveUI.Events.WPF: the Events() wrappers of the System.Windows.Controls.Primitives types whose
// events the UI observes (see SystemWindowsEvents.cs).
using System.Reactive.Linq;
using System.Windows.Controls;

namespace System.Windows.Controls.Primitives;

public static class EventsMixin
{
    public static ButtonBaseEvents Events(this ButtonBase item) => new(item);

    public static ToggleButtonEvents Events(this ToggleButton item) => new(item);

    public static SelectorEvents Events(this Selector item) => new(item);
}

public class ButtonBaseEvents : ControlEvents
{
    private readonly ButtonBase _data;

    public ButtonBaseEvents(ButtonBase data) : base(data) => _data = data;

    public IObservable<RoutedEventArgs> Click => Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
        h => (_, e) => h(e), h => _data.Click += h, h => _data.Click -= h);
}

public class ToggleButtonEvents : ButtonBaseEvents
{
    private readonly ToggleButton _data;

    public ToggleButtonEvents(ToggleButton data) : base(data) => _data = data;

    public IObservable<RoutedEventArgs> Checked => Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
        h => (_, e) => h(e), h => _data.Checked += h, h => _data.Checked -= h);

    public IObservable<RoutedEventArgs> Unchecked => Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
        h => (_, e) => h(e), h => _data.Unchecked += h, h => _data.Unchecked -= h);
}

public class SelectorEvents : ControlEvents
{
    private readonly Selector _data;

    public SelectorEvents(Selector data) : base(data) => _data = data;

    public IObservable<SelectionChangedEventArgs> SelectionChanged => Observable.FromEvent<SelectionChangedEventHandler, SelectionChangedEventArgs>(
        h => (_, e) => h(e), h => _data.SelectionChanged += h, h => _data.SelectionChanged -= h);
}
