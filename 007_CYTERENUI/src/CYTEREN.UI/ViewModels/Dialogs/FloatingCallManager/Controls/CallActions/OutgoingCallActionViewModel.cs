/*
 * Provides a single hang-up command for an outgoing call. It ends the call by passing the
 * participant's id to the phone service, which is injected or resolved from Splat's locator.
 */
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Phone.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using System.Reactive;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.CallActions;

public class OutgoingCallActionViewModel : DisposableReactiveObject, ICallActionViewModel
{
    #region Fields

    private readonly IPhoneService _phoneService;

    private bool _disposed;

    /// <summary>
    /// The proxy is kept, so the id is read from it each time the command runs.
    /// </summary>
    private readonly CallParticipantProxy _callParticipant;

    #endregion


    #region Properties

    public ReactiveCommand<Unit, Unit> HangupCallCommand { get; }

    #endregion


    #region Construction

    public OutgoingCallActionViewModel(CallParticipantProxy callParticipant, IPhoneService? phoneService = null)
    {
        _callParticipant = callParticipant;
        _phoneService = phoneService ?? Splat.Locator.Current.GetService<IPhoneService>();

        HangupCallCommand = ReactiveCommand.Create(HangupCall);
    }

    #endregion


    #region Functions

    private void HangupCall() =>
        _phoneService.HangupCall(_callParticipant.CallParticipantId);

    #endregion


    /// <summary>
    /// Disposes the command once, on explicit disposal, and always forwards to the base Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                HangupCallCommand?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
