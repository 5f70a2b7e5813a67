/*
 * Base class for dialog view models that pairs six commands (close, submit and cancel, each in a
 * synchronous and an asynchronous form) with overridable hooks. Each command calls its hook, and
 * only when the hook returns true does it raise RequestClose, with a result of null for close,
 * true for submit and false for cancel. Derived classes keep a dialog open by returning false from
 * a hook. Disposal releases all six commands once, guarded by a flag, and then hands over to the
 * base class.
 */
using ReactiveUI;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Dialogs.Base;

public abstract class DialogViewModel : DisposableReactiveObject, IDialogViewModel
{
    private bool _disposed;

    public event IDialogViewModel.RequestCloseEventHandler RequestClose;

    public virtual DialogType DialogType =>
    DialogType.Default;

    public virtual DialogProperties? DialogProperties { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public ReactiveCommand<Unit, Unit> SubmitCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseAsyncCommand { get; }

    /// <summary>
    /// The constructor assigns this class's own backing field; an override in a derived class
    /// changes what callers read, not what the constructor created.
    /// </summary>
    public virtual ReactiveCommand<Unit, Unit> SubmitAsyncCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelAsyncCommand { get; }

    /// <summary>
    /// Creating a command only wraps the method, so the virtual hooks are not called during
    /// construction; they run each time a command executes.
    /// </summary>
    protected DialogViewModel()
    {
        CloseCommand = ReactiveCommand
        .Create(Close);

        SubmitCommand = ReactiveCommand
        .Create(Submit);

        CancelCommand = ReactiveCommand
        .Create(Cancel);

        CloseAsyncCommand = ReactiveCommand
        .CreateFromTask(CloseAsync);

        SubmitAsyncCommand = ReactiveCommand
        .CreateFromTask(SubmitAsync);

        CancelAsyncCommand = ReactiveCommand
        .CreateFromTask(CancelAsync);
    }

    /// <summary>
    /// A hook returns whether the dialog may close; false means no event is raised and the dialog
    /// stays open.
    /// </summary>
    protected virtual bool CloseEx() =>
        true;

    protected virtual bool SubmitEx() =>
        true;

    protected virtual bool CancelEx() =>
        true;

    protected virtual Task<bool> CloseAsyncEx() =>
        Task.FromResult(true);

    protected virtual Task<bool> SubmitAsyncEx() =>
        Task.FromResult(true);

    protected virtual Task<bool> CancelAsyncEx() =>
        Task.FromResult(true);

    /// <summary>
    /// Does nothing when no handler is attached to RequestClose; derived classes can call it
    /// directly to close with any result.
    /// </summary>
    protected void CloseDialog(bool? dialogResult)
    {
        RequestClose?.Invoke(this, new(dialogResult));
    }

    private void Close()
    {
        if (CloseEx())
        {
            CloseDialog(null);
        }
    }

    private void Submit()
    {
        if (SubmitEx())
        {
            CloseDialog(true);
        }
    }

    private void Cancel()
    {
        if (CancelEx())
        {
            CloseDialog(false);
        }
    }

    private async Task CloseAsync()
    {
        if (await CloseAsyncEx())
        {
            CloseDialog(null);
        }
    }

    /// <summary>
    /// Unlike its siblings this method is protected, so a derived class can build its own submit
    /// command on top of it.
    /// </summary>
    protected async Task SubmitAsync()
    {
        if (await SubmitAsyncEx())
        {
            CloseDialog(true);
        }
    }

    private async Task CancelAsync()
    {
        if (await CancelAsyncEx())
        {
            CloseDialog(false);
        }
    }

    /// <summary>
    /// The flag means a second call disposes nothing more, but it still passes the call on to the
    /// base class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                CloseCommand?.Dispose();
                SubmitCommand?.Dispose();
                CancelCommand?.Dispose();
                CloseAsyncCommand?.Dispose();
                SubmitAsyncCommand?.Dispose();
                CancelAsyncCommand?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
