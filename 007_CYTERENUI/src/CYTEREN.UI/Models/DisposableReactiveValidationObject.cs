/*
 * Validation-aware disposable base: derived types register subscriptions through CleanOnDispose,
 * an explicit Dispose releases them once, and the optional scheduler is handed to the validation
 * base.
 */
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Helpers;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Models;

public abstract class DisposableReactiveValidationObject : ReactiveValidationObject, IDisposable
{
    private protected readonly CompositeDisposable CleanUp;
    private bool _disposed;

    protected DisposableReactiveValidationObject(IScheduler? scheduler = null) : base(scheduler)
    {
        CleanUp = new CompositeDisposable();
    }

    ~DisposableReactiveValidationObject()
    {
        Dispose(false);
    }
    
    protected void CleanOnDispose(IDisposable disposable)
    {
        // A disposable added after CleanUp has been disposed is disposed at once by
        // CompositeDisposable instead of being kept.
        CleanUp.Add(disposable);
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

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
