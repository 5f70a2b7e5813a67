/*
 * Wraps a UciGroupSetting for binding. Name and IsLoggedOn are copied at construction and
 * refreshed when NameChanged or IsLoggedOnChanged fires, so their changes raise PropertyChanged.
 * GroupId, LogonId and PhoneNumbers read the setting directly. Dispose ends both subscriptions but
 * leaves the wrapped setting alone.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Models.Uci.Group;

namespace CYTEREN.UI.Models.Proxies
{
    public class UciGroupSettingProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly IDisposable _cleanUp;

        private string _name;
        private bool _isLoggedOn;

        /// <summary>
        /// Gives code inside the assembly the wrapped setting itself; Name and IsLoggedOn on the
        /// proxy are copies and lag it until the next notification.
        /// </summary>
        internal UciGroupSetting UciGroupSetting { get; }

        public string Name
        {
            get => _name;

            set => SetAndRaise(ref _name, value);
        }

        public bool IsLoggedOn
        {
            get => _isLoggedOn;

            set => SetAndRaise(ref _isLoggedOn, value);
        }

        public string GroupId => UciGroupSetting.GroupId;

        public string LogonId => UciGroupSetting.LogonId;

        public System.Collections.Generic.List<string> PhoneNumbers => UciGroupSetting.PhoneNumbers;

        public UciGroupSettingProxy(UciGroupSetting uciGroupSetting)
        {
            UciGroupSetting = uciGroupSetting;
            Name = uciGroupSetting.Name;
            IsLoggedOn = uciGroupSetting.IsLoggedOn;

            IDisposable nameRefresher = uciGroupSetting.NameChanged.Subscribe(_ =>
            {
                // Re-reads the setting rather than using the notification value.
                Name = uciGroupSetting.Name;
            });

            IDisposable isLoggedOnRefresher = uciGroupSetting.IsLoggedOnChanged.Subscribe(_ =>
            {
                IsLoggedOn = uciGroupSetting.IsLoggedOn;
            });

            _cleanUp = Disposable.Create(() =>
            {
                nameRefresher.Dispose();
                isLoggedOnRefresher.Dispose();
            });
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
