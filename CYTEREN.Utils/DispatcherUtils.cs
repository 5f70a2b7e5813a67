// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Threading.Tasks;
using System.Windows;

namespace CYTEREN.Utils;

/// <summary>Runs code on the UI thread (the application's dispatcher); directly when there is no application or the caller is on it.</summary>
public static class DispatcherUtils
{
    public static void Invoke(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            action();
            return;
        }

        dispatcher.Invoke(action);
    }

    public static T Invoke<T>(Func<T> function)
    {
        var dispatcher = Application.Current?.Dispatcher;
        return dispatcher == null || dispatcher.CheckAccess() ? function() : dispatcher.Invoke(function);
    }

    public static async Task InvokeAsync(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            action();
            return;
        }

        await dispatcher.InvokeAsync(action);
    }

    public static async Task<T> InvokeAsync<T>(Func<T> function)
    {
        var dispatcher = Application.Current?.Dispatcher;
        return dispatcher == null || dispatcher.CheckAccess() ? function() : await dispatcher.InvokeAsync(function);
    }

    public static async Task InvokeAsync(Func<Task> function)
    {
        await await InvokeAsync<Task>(function);
    }
}
