// Stands in for ReactiveUI.Fody's ToPropertyEx: creates the ObservableAsPropertyHelper for an [ObservableAsProperty]
// property and stores it in the field "$Property" that the in-solution weaver added.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers;

public static class ObservableAsPropertyExtensions
{
    /// <summary>
    /// The scheduler is always null here; the library's ToPropertyEx takes one from the caller.
    /// </summary>
    public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(
        this IObservable<TRet> item, TObj source, Expression<Func<TObj, TRet>> property, bool deferSubscription = false)
        where TObj : class, IReactiveObject =>
        Store(source, property, item.ToProperty(source, property, deferSubscription, null));

    public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(
        this IObservable<TRet> item, TObj source, Expression<Func<TObj, TRet>> property, TRet initialValue)
        where TObj : class, IReactiveObject =>
        Store(source, property, item.ToProperty(source, property, initialValue, false, null));

    private static ObservableAsPropertyHelper<TRet> Store<TObj, TRet>(
        TObj source, Expression<Func<TObj, TRet>> property, ObservableAsPropertyHelper<TRet> helper)
    {
        var name = ((MemberExpression)property.Body).Member.Name;
        for (var type = source.GetType(); type is not null; type = type.BaseType)
        {
            var field = type.GetField("$" + name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field is not null)
            {
                field.SetValue(source, helper);
                return helper;
            }
        }

        throw new InvalidOperationException(
            $"{source.GetType().Name}.{name} has no woven helper: mark it [ObservableAsProperty] and weave the assembly with ReactiveUI.Fody.");
    }
}
