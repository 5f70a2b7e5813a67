/*
 * Wraps a redirect setting so its destination, destination type and enabled flag can be bound.
 * These three are copied at construction and refreshed from the model whenever it signals a
 * change, while the other members read straight through to the model. Setting a bindable property
 * changes only the proxy. GetUciRedirectSetting hands back the wrapped model.
 */
using DynamicData.Binding;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Uci.Redirect;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;


namespace CYTEREN.UI.Models.Proxies
{
    public class UciRedirectSettingProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly UciRedirectSetting _uciRedirectSetting;
        private readonly IDisposable _cleanUp;
        private string _destination;
        private UciRedirectSettingDestinationType _destinationType;
        private bool _isEnabled;


        public string Destination
        {
            get => _destination;
            set => SetAndRaise(ref _destination, value);
        }

        public UciRedirectSettingDestinationType DestinationType
        {
            get => _destinationType;
            set => SetAndRaise(ref _destinationType, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetAndRaise(ref _isEnabled, value);
        }


        // -------------------

        public string CalledNumber => _uciRedirectSetting.CalledNumber;

        /// <summary>
        /// These pass-through members read the model on every access and raise no PropertyChanged,
        /// so bindings to them see model changes only when they re-read the value.
        /// </summary>
        public bool IsGroupRedirect => _uciRedirectSetting.IsGroupRedirect;

        public UciRedirectSettingType UciRedirectType => _uciRedirectSetting.UciRedirectType;

        public List<UciMailbox> Mailboxes => _uciRedirectSetting.Mailboxes;

        // -------------------

        public UciRedirectSettingProxy( UciRedirectSetting uciRedirectSetting )
        {
            // -----------------------------
            _uciRedirectSetting = uciRedirectSetting;

            Destination = uciRedirectSetting.Destination;
            DestinationType = uciRedirectSetting.DestinationType;
            IsEnabled = uciRedirectSetting.IsEnabled;

            // -----------------------------
            var destinationRefresher = uciRedirectSetting.DestinationChanged.Subscribe(_ => Destination = uciRedirectSetting.Destination);
            // The emitted value is ignored and the property is re-read from the model, so the
            // proxy takes the model's state at the moment of the notification.
            var destinationTypeRefresher = uciRedirectSetting.DestinationTypeChanged.Subscribe(_ => DestinationType = uciRedirectSetting.DestinationType);
            var isEnabledRefresher = uciRedirectSetting.IsEnabledChanged.Subscribe(_ => IsEnabled = uciRedirectSetting.IsEnabled);

            // -----------------------------
            _cleanUp = Disposable.Create(() =>
            {
                // Ends the three change subscriptions. The wrapped model stays referenced for the
                // pass-through members and GetUciRedirectSetting.
                destinationRefresher.Dispose();
                destinationTypeRefresher.Dispose();
                isEnabledRefresher.Dispose();
            });
        }

        public UciRedirectSetting GetUciRedirectSetting()
        {
            return _uciRedirectSetting;
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
