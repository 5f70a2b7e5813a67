/*
 * Adds the extras menu to the floating call manager as a call action that never needs a licence,
 * is visible in every call state and sits at index 4. Its command does nothing; the actual actions
 * live in the menu view model it creates and owns.
 */
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Extras;

#region

#endregion

public class ExtrasActionViewModel : CallActionViewModel, ISelectableAction
{
    #region FIELDS

    private bool _disposed;

    #endregion

    public ExtrasActionViewModel(CallGroupProxy callGroupProxy) : base(callGroupProxy)
    {
        // Only the call group is passed, so the menu resolves all its services through its own
        // defaults.
        MenuViewModel = new ExtrasActionMenuViewModel(callGroupProxy);
        Command = CommandUtils.CreateEmptyCommand();
    }

    public override bool RequiresLicence => false;

    public override int Index => 4;

    #region PROPERTIES

    public DisposableReactiveObject MenuViewModel { get; }

    public override ReactiveCommand<Unit, Unit> Command { get; }

    #endregion

    protected override bool DetermineVisibility(CYTEREN.Domain.Services.Call.Models.OneHubCallState callState,
        CallParticipantProxy callParticipantProxy)
    {
        return true;
    }

    protected override void Dispose(bool disposing)
    {
        // Disposes the owned menu and command once, then always defers to the base class.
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
