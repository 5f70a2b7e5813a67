/*
 * Wraps a UciFunctionKey for binding. State, UciUserState and ImageHash are copied from the key at
 * construction. They are then refreshed from the KeyStateChanged, UserStateChanged and
 * ImageHashChanged streams, each raising PropertyChanged, while the other properties read the key
 * directly. Dispose ends the three subscriptions and also disposes the wrapped key, so the proxy
 * owns the key's lifetime.
 */
using System;
using DynamicData.Binding;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Models.Uci.FunctionKeys;
using System.Collections.Generic;
using System.Reactive.Disposables;
using CYTEREN.Domain.Models.Uci.UserState;

namespace CYTEREN.UI.Models.Proxies
{
    public class UciFunctionKeyProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly UciFunctionKey _uciFunctionKey;
        private readonly IDisposable _cleanUp;

        private UciFunctionKeyState _state;
        private UciUserState _uciUserState;
        private string _imageHash;

        public UciFunctionKeyState State
        {
            get => _state;
            set => SetAndRaise(ref _state, value);
        }

        public UciUserState UciUserState
        {
            get => _uciUserState;
            set => SetAndRaise(ref _uciUserState, value);
        }

        public string ImageHash
        {
            get => _imageHash;
            set => SetAndRaise(ref _imageHash, value);
        }

        public string Id => _uciFunctionKey.Id;
        public string Name => _uciFunctionKey.Name;
        public string JabberId => _uciFunctionKey.JabberId;
        public string InternalPhone => _uciFunctionKey.InternalPhone;
        public string Fax => _uciFunctionKey.Fax;
        public List<UciPhoneNumber> FaxNumbers => _uciFunctionKey.FaxNumbers;
        public string Email => _uciFunctionKey.Email;
        public UciFunctionKeyType KeyType => _uciFunctionKey.KeyType;

        public UciFunctionKeyProxy(UciFunctionKey uciFunctionKey)
        {
            _uciFunctionKey = uciFunctionKey;
            // Copying before subscribing gives bound views real values at once, instead of
            // defaults until the first change notification.
            State = uciFunctionKey.State;
            UciUserState = uciFunctionKey.UciUserState;
            ImageHash = uciFunctionKey.ImageHash;

            // Each handler re-reads the key's current value instead of using the notification
            // payload.
            IDisposable stateRefresher = uciFunctionKey.KeyStateChanged
                .Subscribe(_ => { State = uciFunctionKey.State; });

            IDisposable uciUserStateRefresher = uciFunctionKey.UserStateChanged
                .Subscribe(_ => { UciUserState = uciFunctionKey.UciUserState; });

            IDisposable imageHashRefresher = uciFunctionKey.ImageHashChanged
                .Subscribe(_ => { ImageHash = uciFunctionKey.ImageHash; });

            _cleanUp = Disposable.Create(() =>
            {
                stateRefresher.Dispose();
                uciUserStateRefresher.Dispose();
                imageHashRefresher.Dispose();
            });
        }

        public void Dispose()
        {
            // The key is disposed before the subscriptions end, so two proxies built on one key
            // share that disposal.
            _uciFunctionKey?.Dispose();
            _cleanUp?.Dispose();
        }
    }
}
