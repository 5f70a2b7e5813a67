// Stands in for ReactiveUI.WPF's change notification for dependency properties, so that WhenAnyValue and the
// bindings can observe WPF control properties (e.g. TextBox.Text, ListBox.SelectedItem).
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Expression = System.Linq.Expressions.Expression;

namespace ReactiveUI;

public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
{
    public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) =>
        !beforeChanged && typeof(DependencyObject).IsAssignableFrom(type) && FindProperty(type, propertyName) is not null ? 4 : 0;

    public IObservable<IObservedChange<object, object>> GetNotificationForProperty(
        object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
    {
        var descriptor = DependencyPropertyDescriptor.FromProperty(FindProperty(sender.GetType(), propertyName), sender.GetType());
        return Observable.Create<IObservedChange<object, object>>(observer =>
        {
            EventHandler handler = (_, _) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
            descriptor.AddValueChanged(sender, handler);
            return () => descriptor.RemoveValueChanged(sender, handler);
        });
    }

    private static DependencyProperty FindProperty(Type type, string propertyName)
    {
        for (var current = type; current is not null; current = current.BaseType)
        {
            var field = current.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            if (field?.GetValue(null) is DependencyProperty property)
            {
                return property;
            }
        }

        return null;
    }
}
