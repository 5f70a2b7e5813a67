/*
 * Contracts for call actions, each exposing a command, an ordering index, a visibility flag and a
 * licence flag. Selectable actions also carry a menu view model.
 */
using System.Reactive;
using ReactiveUI;
using CYTEREN.UI.Models;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;

public interface ICallActionViewModel
{
    ReactiveCommand<Unit, Unit> Command { get; }

    int Index { get; }

    bool IsVisible { get; }

    bool HasLicence { get; }
}

public interface ISelectableAction : ICallActionViewModel
{
    DisposableReactiveObject MenuViewModel { get; }
}
