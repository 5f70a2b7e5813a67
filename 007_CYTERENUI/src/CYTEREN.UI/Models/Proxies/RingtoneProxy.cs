/*
 * Exposes a ringtone's playing, internal and external flags as change-notifying properties, while
 * the file path and custom flag are read live from the ringtone. Three subscriptions keep the
 * flags in step with the ringtone's change streams. They are combined into one disposable that
 * Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Audio.Models;

namespace CYTEREN.UI.Models.Proxies
{
    public sealed class RingtoneProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly IDisposable _cleanUp;
        /// <summary>
        /// Public so that callers can reach the wrapped ringtone directly.
        /// </summary>
        public readonly Ringtone Ringtone;

        private bool _isPlaying;
        private bool _isInternal;
        private bool _isExternal;

        /// <summary>
        /// Setting these flags changes only the proxy. Nothing here writes back to the ringtone,
        /// and the next change event overwrites the proxy's value.
        /// </summary>
        public bool IsPlaying
        {
            get => _isPlaying;
            set => SetAndRaise(ref _isPlaying, value);
        }

        public bool IsInternal
        {
            get => _isInternal;
            set => SetAndRaise(ref _isInternal, value);
        }

        public bool IsExternal
        {
            get => _isExternal;
            set => SetAndRaise(ref _isExternal, value);
        }

        public string FilePath => this.Ringtone.FilePath;

        public bool IsCustom => this.Ringtone.IsCustom;

        public RingtoneProxy(Ringtone ringtone)
        {
            Ringtone = ringtone;

            IsPlaying = ringtone.IsPlaying;
            IsInternal = ringtone.IsInternal;
            IsExternal = ringtone.IsExternal;

            // No scheduler is applied, so each setter runs on whichever thread its stream emits
            // on.
            var isPlayingRefresher = ringtone.IsPlayingChanged.Subscribe(isPlaying =>
            {
                IsPlaying = isPlaying;
            });

            var isInternalRefresher = ringtone.IsInternalChanged.Subscribe(isInternal =>
            {
                IsInternal = isInternal;
            });

            var isExternalRefresher = ringtone.IsExternalChanged.Subscribe(isExternal =>
            {
                IsExternal = isExternal;
            });

            _cleanUp = Disposable.Create(() =>
            {
                isPlayingRefresher.Dispose();
                isInternalRefresher.Dispose();
                isExternalRefresher.Dispose();
            });
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
