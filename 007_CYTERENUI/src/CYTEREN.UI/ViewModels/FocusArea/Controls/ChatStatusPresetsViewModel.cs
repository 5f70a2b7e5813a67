/*
 * Manages the list of chat status presets and sets the user's chat presence from them. Presets
 * arrive as a DynamicData change set from the presets service, are wrapped one by one in
 * ChatStatusPresetViewModel and are bound to a read-only collection. Selecting a preset sets
 * presence from it. Creating a preset stores it through the service and immediately applies it as
 * presence. After each presence update ChatPresenceSet emits a Unit, and the last one is replayed
 * to late subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Chat;
using CYTEREN.UI.Services.Status;
using CYTEREN.UI.Various;
using CYTEREN.UI.Utils;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using Splat;

namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

public class ChatStatusPresetsViewModel : DisposableReactiveObject
{
    #region Fields

    private readonly IChatStatusPresetsService _chatStatusPresetsService;
    private readonly IStatusService _statusService;

    private bool _disposed;
    private readonly IDisposable _chatStatusPresetsSubscribe;
    private readonly IDisposable _setChatPresenceSubscribe;
    private readonly IDisposable _createChatStatusPresetSetSubscribe;
    private readonly ReadOnlyObservableCollection<ChatStatusPresetViewModel> _chatStatusPresets;
    /// <summary>
    /// Replays the last signal, so an observer that subscribes after a presence update still learns
    /// it happened.
    /// </summary>
    private readonly ReplaySubject<Unit> _chatPresenceSetSubject = new ReplaySubject<Unit>(1);

    #endregion

    #region Properties

    [Reactive] public ChatStatusPresetViewModel SelectedChatStatusPreset { get; set; }

    [Reactive] public ChatStatusOption SelectedChatStatusOption { get; set; }

    [Reactive] public string NewChatStatusMessage { get; set; }

    public IObservable<Unit> ChatPresenceSet => _chatPresenceSetSubject.AsObservable();

    public ReadOnlyObservableCollection<ChatStatusPresetViewModel> ChatStatusPresets => _chatStatusPresets;

    public List<ChatStatusOption> ChatStatusOptions { get; }

    public ReactiveCommand<ChatStatusOption, (XmppPresenceState XmppPresenceState, string Message)> CommandCreateChatStatusPreset { get; }

    #endregion

    #region Ctor
    private readonly NLog.Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    public ChatStatusPresetsViewModel(IChatStatusPresetsService? chatStatusPresetsService = null, IStatusService? statusService = null, IScheduler? scheduler = null)
    {
        _chatStatusPresetsService = chatStatusPresetsService ?? Splat.Locator.Current.GetService<IChatStatusPresetsService>()!;
        _statusService = statusService ?? Splat.Locator.Current.GetService<IStatusService>();
        // Options in fixed order: Available, DoNotDisturb, Away. The first one is preselected
        // below.
        ChatStatusOptions = new List<ChatStatusOption>
        {
            new ChatStatusOption(XmppPresenceState.Available),
            new ChatStatusOption(XmppPresenceState.DoNotDisturb),
            new ChatStatusOption(XmppPresenceState.Away)
        };
        SelectedChatStatusOption = ChatStatusOptions?.First() ?? new ChatStatusOption(XmppPresenceState.Available);
        // Starts empty, which keeps CommandCreateChatStatusPreset disabled until the user types a
        // message.
        NewChatStatusMessage = string.Empty;

        // Transform creates one child view model per added preset. Bind with a reset threshold of
        // 25 resets the collection when a change set holds more changes than that, instead of
        // applying them one by one. DisposeMany disposes children when they are removed or when
        // this subscription ends.
        _chatStatusPresetsSubscribe = _chatStatusPresetsService?.Connect()
            .Transform(chatStatusPreset => new ChatStatusPresetViewModel(chatStatusPreset))
            .Bind(out _chatStatusPresets, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in chat status observable pipeline");

        // Example: selecting a non-default preset (Away, "In meeting") sets presence to Away with
        // "In meeting". A default preset sends its state with an empty message. Null selections
        // are skipped. The work runs on the task pool unless a scheduler is injected.
        _setChatPresenceSubscribe = this
            .WhenAnyValue(x => x.SelectedChatStatusPreset)
            .WhereNotNull()
            .Select(x => x.IsDefault ? (x.XmppPresenceState, string.Empty) : (x.XmppPresenceState, x.Message))
            .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(x => SetChatPresenceAsync(x));

        // Creation is allowed only while NewChatStatusMessage is non-empty.
        var createChatStatusPresetCanExecute = this
            .WhenAnyValue(x => x.NewChatStatusMessage, chatStatusMessage => !string.IsNullOrEmpty(chatStatusMessage));

        CommandCreateChatStatusPreset = ReactiveCommand.Create<ChatStatusOption, (XmppPresenceState XmppPresenceState, string Message)>(
            CreateChatStatusPreset, createChatStatusPresetCanExecute);

        // Each created preset is applied at once as the current presence.
        _createChatStatusPresetSetSubscribe = CommandCreateChatStatusPreset
            .Subscribe(x => SetChatPresenceAsync(x));
    }

    #endregion

    #region Methods

    /// <summary>
    /// Runs synchronously despite its name. It passes the service task to Await and then emits on
    /// ChatPresenceSet. Both the selection pipeline and preset creation use it.
    /// </summary>
    private void SetChatPresenceAsync((XmppPresenceState XmppPresenceState, string Message) chatPresenceArgs)
    {
        Tracking.TrackMetrics("FocusArea", "SetChatPresence");


        (XmppPresenceState xmppPresenceState, string message) = chatPresenceArgs;
        _statusService.SetChatPresenceAsync(xmppPresenceState, message)
        .Await();
        this._chatPresenceSetSubject?.OnNext(Unit.Default);
    }

    /// <summary>
    /// Example: option DoNotDisturb with message "Focus" stores that preset and returns
    /// (DoNotDisturb, "Focus"). NewChatStatusMessage is not cleared here.
    /// </summary>
    private (XmppPresenceState XmppPresenceState, string Message) CreateChatStatusPreset(ChatStatusOption chatStatusOption)
    {
        Tracking.TrackMetrics("FocusArea", "AddChatPresenceDefault");

        (XmppPresenceState XmppPresenceState, string Message) chatPresenceArgs;

        var xmppPresenceState = chatStatusOption.XmppPresenceState;

        _chatStatusPresetsService.AddChatStatusPreset(xmppPresenceState, NewChatStatusMessage);

        chatPresenceArgs = (xmppPresenceState, NewChatStatusMessage);

        return chatPresenceArgs;
    }
    /// <summary>
    /// Subscriptions are released before the subject and the command they use. The flag keeps a
    /// second call from releasing them again.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _chatStatusPresetsSubscribe?.Dispose();
                _setChatPresenceSubscribe?.Dispose();
                _createChatStatusPresetSetSubscribe?.Dispose();
                _chatPresenceSetSubject?.Dispose();
                CommandCreateChatStatusPreset?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
