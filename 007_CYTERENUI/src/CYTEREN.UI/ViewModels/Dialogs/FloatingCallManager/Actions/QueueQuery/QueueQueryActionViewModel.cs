/*
 * Offers a call action, visible while the call is ringing and the participant has bot output,
 * whose command opens a dialog listing that output. The command is built once in the constructor
 * but reads the call group's primary participant only when it runs.
 */
using System.Reactive;
using ReactiveUI;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.QueueQuery;

/// <inheritdoc />
public class QueueQueryActionViewModel : CallActionViewModel, IImmediateAction
{
    private readonly IDialogService _dialogService;
    /// <inheritdoc />
    public override int Index => 3;

    public override ReactiveCommand<Unit, Unit> Command { get; }

    public QueueQueryActionViewModel(CallGroupProxy callGroupProxy, IDialogService dialogService = null)
        : base(callGroupProxy)
    {
        _dialogService = ValidateUtils.EnsureService<IDialogService>(dialogService);

        Command = ReactiveCommand.Create(OpenQueueQueryDialog);
    }

    /// <inheritdoc />
    protected override bool DetermineVisibility(OneHubCallState callState, CallParticipantProxy callParticipantProxy) =>
        callState is OneHubCallState.Ringing && callParticipantProxy.BotOutput.Count > 0;

    /// <summary>
    /// Builds a new dialog model on each run from the primary participant's number, connected
    /// timestamp and bot output dictionary. The dialog service then shows it under the model's type
    /// name.
    /// </summary>
    private void OpenQueueQueryDialog()
    {
        var participantProxy = CallGroupProxy.PrimaryCallParticipantProxy;
        var viewModel = new QueueQueryDialogModel(participantProxy.PeerNumber, participantProxy.ConnectedTimestamp, participantProxy.BotOutput);
        _dialogService.Show(viewModel, nameof(QueueQueryDialogModel));
    }
}
