/*
 * Offers an action that completes a consultation transfer for the call group's primary participant
 * through the phone service. It is visible when the call is talking in a consultation call, or
 * whenever the call is on internal hold. The async command is created once and disposed with the
 * action.
 */
using System.Reactive;
using ReactiveUI;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models.Proxies;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Redirect;

public class RedirectConsultActionViewModel : CallActionViewModel, IImmediateAction
{
    private readonly IPhoneService _phoneService;
    private bool _disposed;

    /// <inheritdoc />
    public override int Index => 1;

    /// <inheritdoc />
    public override ReactiveCommand<Unit, Unit> Command { get; }

    public RedirectConsultActionViewModel(CallGroupProxy callGroupProxy, IPhoneService phoneService = null)
        : base(callGroupProxy)
    {
        _phoneService = ValidateUtils.EnsureService<IPhoneService>(phoneService);
        
        Command = ReactiveCommand.CreateFromTask(TransferConsultationCallAsync);
    }
    
    /// <inheritdoc />
    protected override bool DetermineVisibility(OneHubCallState callState, CallParticipantProxy callParticipantProxy)
    {
        // For example, Talking with IsConsultationCall false matches no case and returns false,
        // while InternalHold returns true even when IsConsultationCall is false.
        switch (callState)
        {
            case OneHubCallState.Talking when CallGroupProxy.IsConsultationCall:
            case OneHubCallState.InternalHold:
                return true;
        }
        return false;
    }

    /// <summary>
    /// The participant id is read when the command runs, not at construction, so it follows the
    /// group's current primary participant.
    /// </summary>
    private async Task TransferConsultationCallAsync() =>
        await _phoneService.TransferConsultationCallAsync(CallGroupProxy.PrimaryCallParticipantId);

    protected override void Dispose(bool disposing)
    {
        // The guard keeps the command from being disposed twice; base.Dispose runs on every call.
        if (!_disposed)
        {
            if (disposing)
            {
                Command?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
