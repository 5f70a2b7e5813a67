/*
 * Presents either a user's or a group's presence through one bindable type. The user constructor
 * copies and tracks telephony state, chat state, chat message, do-not-disturb and redirect. The
 * group constructor handles only telephony state and redirect, and sets IsGroupPresence so
 * consumers can tell the two apart. Every tracked handler is tied to _cleanUp, which Dispose
 * releases once.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Presence.Models;
using CYTEREN.UI.Helper.Extensions;

namespace CYTEREN.UI.Models.Proxies;

public sealed class OneHubPresenceStateProxy : AbstractNotifyPropertyChanged, IDisposable
{
   private bool _disposed;

   private OneHubTelephonyState _telephonyState;
   public OneHubTelephonyState TelephonyState
   {
      get => _telephonyState;
      set => SetAndRaise(ref _telephonyState, value);
   }

   private OneHubChatState _chatState;
   public OneHubChatState ChatState
   {
      get => _chatState;
      set => SetAndRaise(ref _chatState, value);
   }

   private string _chatStateMessage;
   public string ChatStateMessage
   {
      get => _chatStateMessage;
      set => SetAndRaise(ref _chatStateMessage, value);
   }

   private bool _doNotDisturb;
   public bool DoNotDisturb
   {
      get => _doNotDisturb;
      set => SetAndRaise(ref _doNotDisturb, value);
   }

   private bool _redirectEnabled;
   public bool RedirectEnabled
   {
      get => _redirectEnabled;
      set => SetAndRaise(ref _redirectEnabled, value);
   }

   /// <summary>
   /// Copied at construction, because the proxy keeps no reference to the source state.
   /// </summary>
   public string Id { get; }

   /// <summary>
   /// True only when built from a group presence state; it is set once and never changes.
   /// </summary>
   public bool IsGroupPresence { get; }

   private readonly CompositeDisposable _cleanUp = [];

   public OneHubPresenceStateProxy(OneHubUserPresenceState presenceState)
   {
      Id = presenceState.Id;
      IsGroupPresence = false;
      TelephonyState = presenceState.TelephonyState;
      ChatState = presenceState.ChatState;
      ChatStateMessage = presenceState.ChatStateMessage;
      DoNotDisturb = presenceState.DoNotDisturb;
      RedirectEnabled = presenceState.RedirectEnabled;

      presenceState.TelephonyStateChanged.Track(value => TelephonyState = value, _cleanUp);
      presenceState.ChatStateChanged.Track(value => ChatState = value, _cleanUp);
      presenceState.ChatStateMessageChanged.Track(value => ChatStateMessage = value, _cleanUp);
      presenceState.DoNotDisturbChanged.Track(value => DoNotDisturb = value, _cleanUp);
      presenceState.RedirectEnabledChanged.Track(value => RedirectEnabled = value, _cleanUp);
   }

   /// <summary>
   /// For a group, ChatState, ChatStateMessage and DoNotDisturb are never assigned, so they stay at
   /// their defaults (the enum's zero value, null and false) and raise no notifications.
   /// </summary>
   public OneHubPresenceStateProxy(OneHubGroupPresenceState presenceState)
   {
      Id = presenceState.Id;
      IsGroupPresence = true;
      TelephonyState = presenceState.TelephonyState;
      RedirectEnabled = presenceState.RedirectEnabled;

      presenceState.TelephonyStateChanged.Track(value => TelephonyState = value, _cleanUp);
      presenceState.RedirectEnabledChanged.Track(value => RedirectEnabled = value, _cleanUp);
   }


   public void Dispose()
   {
      if (_disposed)
         return;

      // No null check is needed: _cleanUp is readonly and initialised at declaration.
      _cleanUp.Dispose();
      _disposed = true;
   }
}
