/*
 * Represents one task item whose completion checkbox calls back into the owner: each change of
 * IsCompleted after construction is passed to the supplied delegate.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CYTEREN.UI.ViewModels.Widgets.CallList.Controls
{
    public class SummaryTaskItemViewModel : CYTEREN.UI.Models.DisposableReactiveObject
    {
        private readonly Func<bool, Task> _updateTaskAsync;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        public string Id { get; }

        public string Description { get; }

        [Reactive]
        public bool IsCompleted { get; set; }

        private bool _disposed;

        public SummaryTaskItemViewModel(string id, string description, bool isCompleted, Func<bool, Task> updateTaskAsync)
        {
            Id = id;
            Description = description;
            IsCompleted = isCompleted;
            // Checked before the subscription below, which calls the delegate on every toggle.
            _updateTaskAsync = updateTaskAsync ?? throw new ArgumentNullException(nameof(updateTaskAsync));

            // Skip(1) drops the value WhenAnyValue emits on subscribing, so setting IsCompleted in
            // the constructor does not trigger an update.
            this.WhenAnyValue(x => x.IsCompleted)
                .Skip(1)
                .Subscribe(async (completed) =>
                {
                    // The lambda is async void, so an exception escaping it would not reach the
                    // subscription; each one is written to the debug output instead.
                    try
                    {
                        await _updateTaskAsync(completed);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex);
                    }
                })
                .DisposeWith(_cleanUp);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
