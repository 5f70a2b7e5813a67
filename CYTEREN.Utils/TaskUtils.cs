// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Threading.Tasks;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public static class TaskUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>Lets the task run on without waiting for it (fire and forget); its exception is logged.</summary>
    public static async void Await(this Task task)
    {
        try
        {
            await task;
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }

    /// <summary>Lets the task run on without waiting for it; <paramref name="onResult"/> gets its result (on the caller's context unless <paramref name="continueOnCapturedContext"/> is false); an exception is logged.</summary>
    public static async Task Await<T>(this Task<T> task, Action<T> onResult, bool continueOnCapturedContext = true)
    {
        try
        {
            var result = await task.ConfigureAwait(continueOnCapturedContext);
            onResult?.Invoke(result);
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }
}
