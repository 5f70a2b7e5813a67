/*
 * Provides an immediate action that moves the call group's primary participant into a conference
 * consultation call through the phone service. The optional scheduler is handed to the base class.
 * The command is created without a can-execute condition of its own.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using ReactiveUI;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Conference;

public class ConferenceConsultActionViewModel : CallActionViewModel, IImmediateAction, ICallActionViewModel
{
    #region Private Fields
    private readonly IPhoneService _phoneService;
    private bool _disposed;
    #endregion

    #region Constructor
    public ConferenceConsultActionViewModel(CallGroupProxy callGroupProxy, IPhoneService phoneService = null, IScheduler scheduler = null) : base(callGroupProxy, scheduler: scheduler)
    {
        _phoneService = phoneService.EnsureService();
        Command = ReactiveCommand.CreateFromTask(TransferToConferenceConsultationCallAsync);
    }
    #endregion
    
    
    #region Public Properties
    public override int Index => 2;

    public override ReactiveCommand<Unit, Unit> Command { get; }
    #endregion

    #region Action Configuration

    /// <summary>
    /// A basic call on hold shows the action only for a consultation call, while Idle and
    /// DtmfCollection show it with no further check. Every other state hides it.
    /// </summary>
    protected override bool DetermineVisibility(OneHubCallState callState, CallParticipantProxy callParticipantProxy)
    {
        return callState switch
        {
            OneHubCallState.BasicCallOnHold when CallGroupProxy.IsConsultationCall => true,
            OneHubCallState.Idle or OneHubCallState.DtmfCollection => true,
            _ => false
        };
    }
    #endregion

    #region Host Commands Methods

    private async Task TransferToConferenceConsultationCallAsync()
    {
        await _phoneService.TransferToConferenceConsultationCallAsync(CallGroupProxy.PrimaryCallParticipantId);
    }

    #endregion

    #region DisposableReactiveObject
    
    /// <summary>
    /// The _disposed flag keeps the command disposal to one time even if Dispose is called again,
    /// while base.Dispose runs each time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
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
    #endregion
}
