/*
 * Presents a user's telephony and chat state as bindable properties. The constructor copies six
 * values from the model, then subscribes to six change streams that push each new value into the
 * matching property. SetAndRaise there raises PropertyChanged only on an actual change. AccountId
 * is read straight from the wrapped model. Dispose ends the subscriptions, and the proxy then
 * keeps its last values; writes to its setters never reach the model.
 */
using DynamicData.Binding;
using CYTEREN.Domain.Models.Uci.UserState;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using CYTEREN.Domain.Models.Events;


namespace CYTEREN.UI.Models.Proxies
{
    public class UciUserStateProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Kept for AccountId, which reads it on each access and raises no change notification.
        /// </summary>
        private readonly UciUserState _uciUserState;
        private readonly IDisposable _cleanUp;
        /// <summary>
        /// Backing fields for the six mirrored values, each written only through SetAndRaise.
        /// </summary>
        private TelephonyUserState _telephonyState;
        private bool _doNotDisturb;
        private XmppPresenceState _chatPresence;
        private string _chatPresenceMessage;
        private bool _redirectAlways;
        private string _avatarHash;


        public TelephonyUserState TelephonyState
        {
            get => _telephonyState;
            set => SetAndRaise(ref _telephonyState, value);
        }

        public bool DoNotDisturb
        {
            get => _doNotDisturb;
            set => SetAndRaise(ref _doNotDisturb, value);
        }

        public XmppPresenceState ChatPresence
        {
            get => _chatPresence;
            set => SetAndRaise(ref _chatPresence, value);
        }

        public string ChatPresenceMessage
        {
            get => _chatPresenceMessage;
            set => SetAndRaise(ref _chatPresenceMessage, value);
        }

        public bool RedirectAlways
        {
            get => _redirectAlways;
            set => SetAndRaise(ref _redirectAlways, value);
        }

        public string AvatarHash
        {
            get => _avatarHash;
            set => SetAndRaise(ref _avatarHash, value);
        }


        // -------------------

        public int AccountId => _uciUserState.AccountId;

        // -------------------


        public UciUserStateProxy( UciUserState uciUserState )
        {
            // -----------------------------
            _uciUserState = uciUserState;

            // -----------------------------
            TelephonyState = uciUserState.TelephonyState;
            // Copying before subscribing gives bindings the model's current state from
            // construction on, without waiting for a change.
            DoNotDisturb = uciUserState.DoNotDisturb;
            ChatPresence = uciUserState.ChatPresence;
            ChatPresenceMessage = uciUserState.ChatPresenceMessage;
            RedirectAlways = uciUserState.RedirectAlways;
            AvatarHash = uciUserState.AvatarHash;

            // -----------------------------
            var telephonyStateRefresher = uciUserState.TelephonyStateChanged.Subscribe(telephonyState => TelephonyState = telephonyState);
            // Each stream's emitted value is used directly rather than re-read from the model.
            // With no ObserveOn, the setters run on the thread the stream emits on.
            var doNotDisturbRefresher = uciUserState.DoNotDisturbChanged.Subscribe(doNotDisturb => DoNotDisturb = doNotDisturb);
            var chatPresenceRefresher = uciUserState.ChatPresenceChanged.Subscribe(chatPresence => ChatPresence = chatPresence);
            var chatPresenceMessageRefresher = uciUserState.ChatPresenceMessageChanged.Subscribe(chatPresenceMessage => ChatPresenceMessage = chatPresenceMessage);
            var redirectAlwaysRefresher = uciUserState.RedirectAlwaysChanged.Subscribe(redirectAlways => RedirectAlways = redirectAlways);
            var avatarHashRefresher = uciUserState.AvatarHashChanged.Subscribe(avatarHash => AvatarHash = avatarHash);

            // -----------------------------
            _cleanUp = Disposable.Create(() =>
            {
                // All six subscriptions end together. Disposable.Create runs this action at most
                // once, so repeated Dispose calls do nothing more.
                telephonyStateRefresher.Dispose();
                doNotDisturbRefresher.Dispose();
                chatPresenceRefresher.Dispose();
                chatPresenceMessageRefresher.Dispose();
                redirectAlwaysRefresher.Dispose();
                avatarHashRefresher.Dispose();
            });
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
