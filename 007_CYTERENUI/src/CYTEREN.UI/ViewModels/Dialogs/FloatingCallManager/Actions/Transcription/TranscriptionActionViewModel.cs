/*
 * Implements a talking-call action that moves a transcription session through start, pause and
 * resume. A companion proxy mirrors the session's state as a property that raises change
 * notifications. The action keeps the current session in a field and wraps it in a
 * TranscriptionSessionProxy. That proxy's state flows through WhenAnyValue into
 * TranscriptionState, which the command switches on. Starting or resuming can show a toast and a
 * confirmation dialog, and refusing the dialog pauses the session again. Each class collects its
 * subscriptions in a CompositeDisposable and releases them on Dispose.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Capability.Models;
using CYTEREN.Domain.Services.Transcription;
using CYTEREN.Domain.Services.Transcription.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Toasts;
using CYTEREN.UI.ViewModels.Dialogs.Messages;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.Utils;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Transcription;

public class TranscriptionActionViewModel : CallActionViewModel, IImmediateAction
{
    private bool _disposed;
    /// <summary>
    /// Owns the subscription that feeds TranscriptionState and is disposed together with the
    /// action.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();

    private readonly IOneHubTranscriptionSessionService _oneHubTranscriptionSessionService;
    private readonly IToastService _toastService;
    private readonly IDialogService _dialogService;
    
    /// <summary>
    /// Assigned only when a session is started; pause, resume and the notification all use this
    /// instance.
    /// </summary>
    private OneHubTranscriptionSession _transcriptionSession;

    /// <inheritdoc />
    public override bool RequiresLicence => false;

    /// <inheritdoc />
    public override int Index => 3;

    /// <summary>
    /// Replaced on each start; the Reactive attribute raises change notifications, so the nested
    /// WhenAnyValue path switches over to the new proxy.
    /// </summary>
    [Reactive] public TranscriptionSessionProxy TranscriptionSessionProxy { get; set; }

    [ObservableAsProperty] public OneHubTranscriptionState TranscriptionState { get; }

    public override ReactiveCommand<Unit, Unit> Command { get; }

    public TranscriptionActionViewModel(CallGroupProxy callGroupProxy, IOneHubTranscriptionSessionService oneHubTranscriptionSessionService = null, IToastService toastService = null, IDialogService dialogService = null)
        : base(callGroupProxy)
    {
        _oneHubTranscriptionSessionService = ValidateUtils.EnsureService<IOneHubTranscriptionSessionService>(oneHubTranscriptionSessionService);
        _toastService = ValidateUtils.EnsureService<IToastService>(toastService);
        _dialogService = ValidateUtils.EnsureService<IDialogService>(dialogService);

        // Watching the nested path means that when the proxy is replaced, TranscriptionState
        // follows the new proxy's state rather than the disposed one's.
        this.WhenAnyValue(x => x.TranscriptionSessionProxy.TranscriptionState)
            .ToPropertyEx(this, x => x.TranscriptionState)
            .DisposeWith(_cleanUp);

        // ReactiveCommand disables execution while the task is running, so a second click cannot
        // start, pause or resume at the same time.
        Command = ReactiveCommand.CreateFromTask(HandleTranscriptionAsync);
    }

    /// <inheritdoc />
    protected override bool DetermineVisibility(OneHubCallState callState, CallParticipantProxy callParticipantProxy) =>
        callState == OneHubCallState.Talking
        && OneHubCapabilityService.HasServiceCapability(OneHubServiceCapability.Transcription)
        && !callParticipantProxy.IsOpenDoorPossible;

    private async Task HandleTranscriptionAsync()
    {
        // From None or Aborted a new session starts, Processing pauses and Paused resumes; any
        // other state falls through the switch and the command does nothing.
        switch (TranscriptionState)
        {
            case OneHubTranscriptionState.None:
            case OneHubTranscriptionState.Aborted:
                // The returned session is stored before the proxy is built and before notifying,
                // because NotifyTranscriptionStarted reads _transcriptionSession.
                _transcriptionSession = await _oneHubTranscriptionSessionService.StartTranscriptionAsync(CallGroupProxy.PrimaryCallParticipantProxy.UciCallId);
                UpdateTranscriptionSessionProxy(_transcriptionSession);
                await NotifyTranscriptionStarted();
                break;

            case OneHubTranscriptionState.Processing:
                await _oneHubTranscriptionSessionService.PauseTranscriptionAsync(_transcriptionSession);
                break;

            case OneHubTranscriptionState.Paused:
                await _oneHubTranscriptionSessionService.ResumeTranscriptionAsync(_transcriptionSession);
                await NotifyTranscriptionStarted();
                break;
        }
    }

    private void UpdateTranscriptionSessionProxy(OneHubTranscriptionSession transcriptionSession)
    {
        // The previous proxy is disposed first so that its subscription to the old session's state
        // changes stops.
        TranscriptionSessionProxy?.Dispose();
        TranscriptionSessionProxy = new TranscriptionSessionProxy(transcriptionSession);
    }

    /// <summary>
    /// Set from the dialog result; while it is true, later starts and resumes skip the toast and
    /// the dialog.
    /// </summary>
    private bool _confirmedTranscription;
    private async Task NotifyTranscriptionStarted()
    {
        // After aborting the session, the State will be restored - otherwise multiple toasts are displayed.
        if (_transcriptionSession.TranscriptionState == OneHubTranscriptionState.Aborted)
            return;

        // Do not notify if the message is suppressed in the settings
        if (SettingsManager.Settings.SuppressTranscriptionStartedMessage)
            return;

        // Just once during a Transcription lifespan
        if (_confirmedTranscription)
            return;

        // The toast appears before the dialog, so it is shown even if the user then declines.
        _toastService.ShowCallTranscriptionToast(_transcriptionSession.SessionId);

        var messageText = LocalizationResource.CallActionTranscriptionStartedNotify;
        var messageViewModel = new MessageViewModel
        {
            Header = LocalizationResource.CommonTranscriptionStarted,
            Text = messageText,
            SubmitText = LocalizationResource.CommonConfirm,
            ShowCancelButton = false
        };

        // A true result marks the transcription as confirmed; a false result pauses the session
        // that was just started or resumed.
        var result = _dialogService.ShowDialog(messageViewModel, nameof(MessageViewModel));
        _confirmedTranscription = result == true;

        if (result == false)
        {
            // Stop recording if rejected
            await _oneHubTranscriptionSessionService.PauseTranscriptionAsync(_transcriptionSession);
        }

        // Focus goes back to the main window after the dialog, whatever its result.
        WindowUtils.TryActivateWindow(_dialogService.MainWindow);
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Disposing _cleanUp first ends the TranscriptionState subscription before the
                // proxy it watches is disposed.
                _cleanUp?.Dispose();
                TranscriptionSessionProxy?.Dispose();
                Command?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}

/// <summary>
/// Copies the session's state when constructed and then follows TranscriptionStateChanged.
/// SetAndRaise raises PropertyChanged when the value differs, so bindings and WhenAnyValue see each
/// change.
/// </summary>
public class TranscriptionSessionProxy : AbstractNotifyPropertyChanged, IDisposable
{
    private bool _disposed;
    private readonly CompositeDisposable _cleanUp = new();

    private OneHubTranscriptionState _transcriptionState;
    public OneHubTranscriptionState TranscriptionState
    {
        get => _transcriptionState;
        set => SetAndRaise(ref _transcriptionState, value);
    }

    /// <summary>
    /// The initial state is set before subscribing; the Track subscription is registered in
    /// _cleanUp, so disposing the proxy stops further updates.
    /// </summary>
    public TranscriptionSessionProxy(OneHubTranscriptionSession transcriptionSession)
    {
        // Init
        TranscriptionState = transcriptionSession.TranscriptionState;

        // Event Listeners
        transcriptionSession.TranscriptionStateChanged.Track(value => TranscriptionState = value, _cleanUp);
    }
    
    /// <summary>
    /// Repeated calls return early; after disposal TranscriptionState keeps its last value.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        _cleanUp?.Dispose();
        
        _disposed = true;
    }
}
