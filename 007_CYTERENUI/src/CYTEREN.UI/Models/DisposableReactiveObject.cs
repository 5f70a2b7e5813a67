/*
 * Base for reactive objects that gather subscriptions in CleanUp and release them all on an
 * explicit Dispose; the finalizer path skips them, and repeated calls do nothing.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Models;

public abstract class DisposableReactiveObject : ReactiveObject, IDisposable
{
    protected readonly CompositeDisposable CleanUp = new();
    private bool _disposed;

    ~DisposableReactiveObject()
    {
        Dispose(false);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;

        if (disposing)
        {
            CleanUp.Dispose();
        }

        _disposed = true;
    }
}
