/*
 * Creates disabled no-op ReactiveUI commands and runs commands so that their errors are logged.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using NLog;
using ReactiveUI;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.Helper;

public static class CommandUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    public static ReactiveCommand<Unit, Unit> CreateEmptyCommand()
    {
        // The canExecute observable is always false, so any control bound to this command stays
        // disabled.
        return ReactiveCommand.Create(() => { }, Observable.Return(false));
    }

    public static ReactiveCommand<T, Unit> CreateEmptyCommand<T>()
    {
        return ReactiveCommand.Create<T>(_ => { }, Observable.Return(false));
    }

    public static void ExecuteSafe<TParam, TResult>(this ReactiveCommand<TParam, TResult> command, TParam parameter = default)
    {
        // Execute returns an observable that does nothing until it is subscribed. The error
        // handler logs failures so they do not surface unhandled.
        command.Execute(parameter).Subscribe(_ => { }, ex => Logger.Error(ex));
    }
}
