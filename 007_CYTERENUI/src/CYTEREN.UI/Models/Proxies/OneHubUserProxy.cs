/*
 * Exposes a user's id and a change-notifying avatar hash. The hash is kept current by a
 * subscription to the user's avatar changes, which lasts until the proxy is disposed.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Services.User.Models;

namespace CYTEREN.UI.Models.Proxies
{
    public sealed class OneHubUserProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private string _avatarHash;

        public string AvatarHash
        {
            get => _avatarHash;
            set => SetAndRaise(ref _avatarHash, value);
        }

        public string UserId { get; }

        public OneHubUserProxy(OneHubUser user)
        {
            UserId = user.Id;
            AvatarHash = user.AvatarHash;

            // No scheduler is applied, so this handler runs on whatever thread AvatarChanged emits
            // on.
            _cleanUp.Add(user.AvatarChanged.Subscribe(avatarHash => 
            {
                AvatarHash = avatarHash;
            }));
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
