/*
 * Offers hang-up and open-door commands for a door-line call. Opening the door plays the
 * participant's DTMF code on the call. The participant id and the code are copied once in the
 * constructor, so later changes on the proxy do not affect either command.
 */
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using System.Reactive;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;

public class DoorLineCallActionViewModel : DisposableReactiveObject, ICallActionViewModel
{
    #region Fields

    private readonly IPhoneService _phoneService;

    private bool _disposed;

    private readonly string _callParticipantId;

    private readonly string _doorLineDtmfCode;

    #endregion


    #region Properties

    public ReactiveCommand<Unit, Unit> CommandHangup { get; }

    public ReactiveCommand<Unit, Unit> CommandOpenDoor { get; }

    #endregion


    #region Construction

    public DoorLineCallActionViewModel(CallParticipantProxy callParticipantProxy, IPhoneService? phoneService = null)
    {
        // These are snapshots taken at construction, and they are not re-read from the proxy
        // afterwards.
        _callParticipantId = callParticipantProxy.CallParticipantId;
        _doorLineDtmfCode = callParticipantProxy.DoorLineDtmfCode;
        _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();
        CommandHangup = ReactiveCommand.Create(Hangup);
        CommandOpenDoor = ReactiveCommand.Create(OpenDoor);
    }

    #endregion


    #region Functions

    private void Hangup() =>
        _phoneService.HangupCall(_callParticipantId);

    /// <summary>
    /// Sends the stored code as DTMF tones on this call. No check is made on the code before it is
    /// sent.
    /// </summary>
    private void OpenDoor() =>
        _phoneService.PlayDtmf(_callParticipantId, _doorLineDtmfCode);

    #endregion
    
    /// <summary>
    /// Each command is disposed once, only when disposing is true, and base Dispose runs every
    /// time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                CommandHangup?.Dispose();
                CommandOpenDoor?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }

}
