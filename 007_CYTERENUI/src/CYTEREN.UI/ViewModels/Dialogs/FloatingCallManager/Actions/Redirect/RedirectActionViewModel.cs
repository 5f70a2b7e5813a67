/*
 * Provides a ringing-call action that does nothing itself when invoked but carries a forward menu
 * bound to the same call group, where the actual choice is made. The action owns both the menu and
 * its placeholder command and disposes them once.
 */
using System.Reactive;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Forward;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.UI.Helper;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Redirect;

public class RedirectActionViewModel : CallActionViewModel, ISelectableAction
{
    private bool _disposed;
    
    public RedirectActionViewModel(CallGroupProxy callGroupProxy)
        : base(callGroupProxy)
    {
        // Each action instance creates its own menu for this call group, so the menu targets the
        // call this action belongs to.
        MenuViewModel = new ForwardActionMenuViewModel(callGroupProxy);
        // An empty command fills the required Command member; the work happens in MenuViewModel.
        Command = CommandUtils.CreateEmptyCommand();
    }

    /// <inheritdoc />
    public override int Index => 1;

    /// <inheritdoc />
    public DisposableReactiveObject MenuViewModel { get; }

    /// <inheritdoc />
    public override ReactiveCommand<Unit, Unit> Command { get; }

    /// <inheritdoc />
    protected override bool DetermineVisibility(OneHubCallState callState, CallParticipantProxy callParticipantProxy) =>
        callState is OneHubCallState.Ringing;

    /// <summary>
    /// The guard stops the menu and command from being disposed twice; the base class is disposed
    /// on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                MenuViewModel?.Dispose();
                Command?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
