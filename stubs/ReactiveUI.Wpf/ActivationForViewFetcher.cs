// Stands in for ReactiveUI.WPF's activation of views: a FrameworkElement is active while it is loaded
// (Loaded/Unloaded; a Window also ends on Closed), which drives WhenActivated.
using System;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI;

public class ActivationForViewFetcher : IActivationForViewFetcher
{
    public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

    public IObservable<bool> GetActivationForView(IActivatableView view)
    {
        if (view is not FrameworkElement element)
        {
            return Observable.Empty<bool>();
        }

        var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
            h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
        var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
            h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
        var closed = element is Window window
            ? Observable.FromEventPattern(h => window.Closed += h, h => window.Closed -= h).Select(_ => false)
            : Observable.Never<bool>();

        return Observable.Defer(() => Observable.Return(element.IsLoaded))
            .Concat(loaded.Merge(unloaded).Merge(closed))
            .DistinctUntilChanged();
    }
}
