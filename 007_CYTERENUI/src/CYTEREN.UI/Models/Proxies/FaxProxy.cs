/*
 * Wraps a UciFax for binding. Each StateChanged notification copies the fax's State into a local
 * field so PropertyChanged is raised; Id, FaxNumber and Timestamp read the fax directly.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.UI.Models.Proxies
{
    public class FaxProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly IDisposable _cleanUp;
        private readonly UciFax _uciFax;

        /// <summary>
        /// Not copied at construction, so State keeps its default until StateChanged first fires.
        /// </summary>
        private UciFaxState _uciFaxState;

        public UciFaxState State
        {
            get => _uciFaxState;

            set => SetAndRaise(ref _uciFaxState, value);
        }

        public string Id => _uciFax.Id;

        public string FaxNumber => _uciFax.CalledNumber;
        public DateTime Timestamp => _uciFax.Timestamp;

        public FaxProxy(UciFax uciFax)
        {
            _uciFax = uciFax;

            // The handler re-reads uciFax.State rather than using the notification value.
            IDisposable folderRefresher = uciFax.StateChanged.Subscribe(_ => { State = uciFax.State; });

            _cleanUp = Disposable.Create(() =>
            {
                folderRefresher.Dispose();
            });
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
