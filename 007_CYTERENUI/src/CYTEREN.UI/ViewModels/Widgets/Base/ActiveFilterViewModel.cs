using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;

namespace CYTEREN.UI.ViewModels.Widgets.Base
{
    /// <inheritdoc />
    public class ActiveFilterViewModel : CYTEREN.UI.Models.DisposableReactiveObject
    {
        /// <summary>
        /// Buffer size 1 replays only the latest removal request, so a subscriber that attaches
        /// after the command ran still receives it.
        /// </summary>
        private readonly ReplaySubject<ActiveFilterViewModel> _removeFilterRequestedSubject =
            new ReplaySubject<ActiveFilterViewModel>(1);

        /// <summary>
        /// Gibt die anzuzeigende Information zum Filter zurück
        /// </summary>
        /// <value>Anzuzeigende Information zum Filter</value>
        public string Text { get; }

        /// <summary>
        /// Gibt den Typ des angewendeten Filter zurück
        /// </summary>
        /// <value>Typ des angewendeten Filters</value>
        public FilterType FilterType { get; }

        /// <summary>
        /// Gibt einen observable zurück der signalisert wann die Enfernung des Filters angefordert wurde
        /// </summary>
        /// <remarks>Abonnieren Sie diesen Observable um bei Info zu erhalten wann die Entfernung des Filters angefordert wurde</remarks>
        /// <value>Observable für Signal wann die Enfernung des Filters angefordert wurde</value>
        public IObservable<ActiveFilterViewModel> RemoveFilterRequested
        {
            // AsObservable hides the subject, so subscribers can listen but cannot push values or
            // complete it.
            get { return _removeFilterRequestedSubject.AsObservable(); }
        }

        /// <summary>
        /// Gibt einen Kommando zurück um die Entfernung des Filters anzufordern
        /// </summary>
        /// <remarks>Dieses Kommando kann an andere View-Elemente gebunden werden um bei Eingabe die Entfernung des Filters anzufordern</remarks>
        /// <value>Kommando für Entfernung des Filters</value>
        public ReactiveCommand<Unit, Unit> CommandRemoveFilter { get; }

        private bool _disposed;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="ActiveFilterViewModel"/> Klasse
        /// </summary>
        /// <param name="text">Anzuzeigende Information zum Filter</param>
        /// <param name="filterType">Typ des angewendeten Filters</param>
        public ActiveFilterViewModel(string text, FilterType filterType)
        {
            Text = text;
            FilterType = filterType;

            // The command emits this instance, so one handler can serve every filter and still
            // know which one to remove.
            CommandRemoveFilter =
                ReactiveCommand.Create(() => _removeFilterRequestedSubject.OnNext(this));
        }

        protected override void Dispose(bool disposing)
        {
            // The guard releases the subject and command only on the first Dispose call;
            // base.Dispose still runs on every call.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Completing before disposing ends subscriber pipelines normally; disposing
                    // alone would not notify them.
                    _removeFilterRequestedSubject.OnCompleted();
                    _removeFilterRequestedSubject.Dispose();
                    CommandRemoveFilter.Dispose();
                }

                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
