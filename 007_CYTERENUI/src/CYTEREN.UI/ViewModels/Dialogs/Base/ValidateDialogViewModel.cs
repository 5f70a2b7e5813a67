/*
 * Base for dialog view models that close by raising RequestClose with a result: null for close,
 * true for submit and false for cancel. Each of the three actions has a synchronous and an
 * asynchronous command. Each command calls its hook first, and only a true result closes the
 * dialog, so a derived class can keep the dialog open by returning false. Both submit commands can
 * execute only while the validation context reports valid.
 */
using System.Reactive;
using System.Threading.Tasks;
using NLog;
using ReactiveUI;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using SolvaRia.Utils.Utils;
namespace CYTEREN.UI.ViewModels.Dialogs.Base;

public abstract class ValidateDialogViewModel : DisposableReactiveValidationObject, IDialogViewModel
{
    private bool _disposed;

    protected static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    public event IDialogViewModel.RequestCloseEventHandler? RequestClose;
    public virtual DialogType DialogType => DialogType.Default;
    public virtual DialogProperties? DialogProperties { get; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CloseCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SubmitCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseAsyncCommand { get; }
    public virtual ReactiveCommand<Unit, Unit> SubmitAsyncCommand { get; }
    public virtual ReactiveCommand<Unit, Unit> CancelAsyncCommand { get; }

    protected ValidateDialogViewModel(System.Reactive.Concurrency.IScheduler? scheduler = null) : base(scheduler)
    {
        CloseCommand = ReactiveCommand.Create(Close);
        SubmitCommand = ReactiveCommand.Create(Submit, ValidationContext.Valid);
        CancelCommand = ReactiveCommand.Create(Cancel);

        CloseAsyncCommand = ReactiveCommand.CreateFromTask(CloseAsync);
        SubmitAsyncCommand = ReactiveCommand.CreateFromTask(SubmitAsync, ValidationContext.Valid);
        CancelAsyncCommand = ReactiveCommand.CreateFromTask(CancelAsync);
    }

    protected bool CloseEx() => true;
    /// <summary>
    /// Among the synchronous hooks only SubmitEx is virtual; the close and cancel hooks here always
    /// return true.
    /// </summary>
    protected virtual bool SubmitEx() => true;
    protected bool CancelEx() => true;

    /// <summary>
    /// The async hooks return true by default; an override that returns false leaves the dialog
    /// open after its command runs.
    /// </summary>
    protected virtual Task<bool> CloseAsyncEx() => Task.FromResult(true);
    protected virtual Task<bool> SubmitAsyncEx() => Task.FromResult(true);
    protected virtual Task<bool> CancelAsyncEx() => Task.FromResult(true);

    /// <summary>
    /// With no RequestClose subscriber, the call does nothing and nothing closes.
    /// </summary>
    protected void CloseDialog(bool? dialogResult)
    {
        RequestClose?.Invoke(this, new RequestCloseEventArgs(dialogResult));
    }

    protected void Close()
    {
        if (CloseEx()) CloseDialog(null);
    }

    protected void Submit()
    {
        if(SubmitEx()) CloseDialog(true);
    }

    protected void Cancel()
    {
        if(CancelEx()) CloseDialog(false);
    }

    protected async Task CloseAsync()
    {
        if (await CloseAsyncEx()) CloseDialog(null);
    }

    protected async Task SubmitAsync()
    {
        if (await SubmitAsyncEx()) CloseDialog(true);
    }

    protected async Task CancelAsync()
    {
        if (await CancelAsyncEx()) CloseDialog(false);
    }

    /// <summary>
    /// Disposes all six commands once, guarded by _disposed, and then always forwards to the base
    /// class.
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
