/*
 * Offers a one-click request for a callback when the called party is busy. It is shown only for an
 * incoming transfer whose participant reports that callback on busy is possible. Running Command
 * sends the request for the group's primary participant through the phone service.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.CallbackOnBusy;

public class CallbackOnBusyActionViewModel : CallActionViewModel, IImmediateAction, ICallActionViewModel
{
    #region Private Fields
    
    private readonly IPhoneService _phoneService;
    private bool _disposed;
    
    #endregion

    
    #region Public Properties

    public override bool RequiresLicence => false;

    public override int Index => 2;
    
    public override ReactiveCommand<Unit, Unit> Command { get; }
    #endregion
    
    #region Constructor
    
    /// <summary>
    /// phoneService defaults to null and goes through EnsureService, so callers may omit it. The
    /// command is built after that assignment because it calls through _phoneService.
    /// </summary>
    public CallbackOnBusyActionViewModel(CallGroupProxy callGroupProxy, IPhoneService phoneService = null) : base(callGroupProxy)
    {
        _phoneService = phoneService.EnsureService();
        Command = ReactiveCommand.CreateFromTask(RequestCallbackOnBusyAsync);
    }
    #endregion
    
    #region CallAction Configuration
    protected override bool DetermineVisibility(OneHubCallState callState, CallParticipantProxy callParticipantProxy)
    {
        return callState is OneHubCallState.TransferIncoming && callParticipantProxy.IsCallbackOnBusyPossible;
    }
    #endregion
    
    #region Host Commands Methods
    
    private async Task RequestCallbackOnBusyAsync()
    {
        await _phoneService.RequestCallbackOnBusyAsync(CallGroupProxy.PrimaryCallParticipantId);
    }
    #endregion
    
    #region DisposableReactiveObject
    
    /// <summary>
    /// The _disposed flag makes the Command disposal happen at most once, while base.Dispose still
    /// runs on every call.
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
