/*
 * Builds a ReactiveCommand that does nothing and whose canExecute stream yields only false, so it
 * stays disabled.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace CYTEREN.UI.Models
{
    public static class Command
    {
        public static ReactiveCommand<Unit, Unit> Empty()
        {
            IObservable<bool> empty = Observable.Return(false);

            return ReactiveCommand.Create(() => { }, empty);
        }
    }
}
