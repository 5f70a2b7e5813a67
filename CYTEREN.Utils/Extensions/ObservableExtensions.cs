// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using NLog;

namespace CYTEREN.Utils.Extensions;

public static class ObservableExtensions
{
    /// <summary>Subscribes; an error that ends the sequence is written to the log with <paramref name="message"/> instead of being thrown.</summary>
    public static IDisposable SubscribeWithErrorLogging<T>(this IObservable<T> source, Logger logger, string message, Action<T> onNext = null)
    {
        return source.Subscribe(value => onNext?.Invoke(value), exception => logger?.Error(exception, message));
    }
}
