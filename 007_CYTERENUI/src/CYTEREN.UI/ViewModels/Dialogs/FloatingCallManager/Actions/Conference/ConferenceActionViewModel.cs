/*
 * Adds a conference entry whose own command does nothing. Selecting it exposes a
 * ConferenceActionMenuViewModel for the same call group, which holds the actual conference
 * commands.
 */
using System.Reactive;
using ReactiveUI;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Conference;

public class ConferenceActionViewModel : CallActionViewModel, ISelectableAction, ICallActionViewModel
{
    private bool _disposed;

    public ConferenceActionViewModel(CallGroupProxy callGroupProxy) : base(callGroupProxy)
    {
        MenuViewModel = new ConferenceActionMenuViewModel(callGroupProxy);
        Command = CommandUtils.CreateEmptyCommand();
    }
    
    public override int Index => 2;
    
    public DisposableReactiveObject MenuViewModel { get; }
    
    public override ReactiveCommand<Unit, Unit> Command { get; }
    
    /// <summary>
    /// Visible for a basic call on hold unless an open door is possible. Also visible for a running
    /// or held conference, but only when the group reports conference admin; the when guard covers
    /// both states of the or pattern.
    /// </summary>
    protected override bool DetermineVisibility(OneHubCallState callState, CallParticipantProxy callParticipantProxy)
    {
        return callState switch
        {
            OneHubCallState.BasicCallOnHold when !callParticipantProxy.IsOpenDoorPossible => true,
            OneHubCallState.Conference or OneHubCallState.ConferenceOnHold when CallGroupProxy.IsConferenceAdmin => true,
            _ => false
        };
    }
    
    /// <summary>
    /// The menu view model is created and owned here, so it is disposed with this action.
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
