/*
 * Wraps a UciModule for binding. Name and IsActive are copied at construction, then take new
 * values from the NameChanged and IsActiveChanged streams, so their changes raise PropertyChanged.
 * Dispose ends both subscriptions.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Models.Uci.Module;

namespace CYTEREN.UI.Models.Proxies
{
    public class UciModuleProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly IDisposable _cleanUp;

        private string _name;
        private bool _isActive;

        internal UciModule UciModule { get; }

        public string Name
        {
            get => _name;

            set => SetAndRaise(ref _name, value);
        }

        public bool IsActive
        {
            get => _isActive;

            set => SetAndRaise(ref _isActive, value);
        }

        public string Id => UciModule.Id;

        public UciModuleProxy(UciModule uciModule)
        {
            UciModule = uciModule;
            Name = uciModule.Name;
            IsActive = uciModule.IsActive;

            // Unlike the other proxies here, these handlers use the value carried by the
            // notification instead of re-reading the module, so the proxy shows whatever value was
            // pushed.
            IDisposable nameRefresher = uciModule.NameChanged.Subscribe(name =>
            {
                Name = name;
            });

            IDisposable isActiveRefresher = uciModule.IsActiveChanged.Subscribe(isActive =>
            {
                IsActive = isActive;
            });

            _cleanUp = Disposable.Create(() =>
            {
                nameRefresher.Dispose();
                isActiveRefresher.Dispose();
            });
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
