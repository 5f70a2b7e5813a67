/*
 * Wraps one chat status preset for display, exposing its message, its presence state, its default
 * flag and a presence icon. It also offers a command that deletes the preset through the presets
 * service. Default presets cannot be deleted.
 */
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Utils;
using System.Windows.Media;
using Splat;

namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

public class ChatStatusPresetViewModel : DisposableReactiveObject
{
    #region Fields

    private readonly ChatStatusPreset _chatStatusPreset;
    private readonly IChatStatusPresetsService _chatStatusPresetsService;
    private bool _disposed;

    #endregion

    #region Properties

    /// <summary>
    /// Evaluated on every read from the preset's presence state. It is not cached.
    /// </summary>
    public ImageSource ChatPresenceImage => StatusUtils.GetChatPresenceImage(_chatStatusPreset.XmppPresenceState, true);

    public string Message => _chatStatusPreset.Message;

    public XmppPresenceState XmppPresenceState => _chatStatusPreset.XmppPresenceState;

    public bool IsDefault => _chatStatusPreset.IsDefault;

    public ReactiveCommand<Unit, Unit> CommandRemoveChatStatusPreset { get; }

    #endregion

    public ChatStatusPresetViewModel(ChatStatusPreset chatStatusPreset, IChatStatusPresetsService chatStatusPresetsService = null)
    {
        // An injected service wins; otherwise the service is resolved from the Splat locator.
        _chatStatusPresetsService = chatStatusPresetsService ?? Splat.Locator.Current.GetService<IChatStatusPresetsService>()!;
        _chatStatusPreset = chatStatusPreset;

        // Observable.Return emits a single value taken at construction, so CanExecute stays fixed:
        // false for default presets, true for all others.
        CommandRemoveChatStatusPreset = ReactiveCommand.Create(RemoveChatStatusPreset, Observable.Return(!chatStatusPreset.IsDefault));
    }

    #region Methods

    private void RemoveChatStatusPreset()
    {
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("FocusArea", "DeleteChatPresenceDefault");

        // Only asks the service to remove the preset. In ChatStatusPresetsViewModel the resulting
        // change set drops this item, and DisposeMany then disposes it.
        _chatStatusPresetsService.RemoveChatStatusPreset(_chatStatusPreset);
    }
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                CommandRemoveChatStatusPreset?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
