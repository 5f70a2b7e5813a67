/*
 * Abstract bases for call action view models: one for menus, and one whose subclasses do their
 * work at once in Action. Both keep Dispose empty.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Controls.OtherActions.Base
{
    public abstract class CallGroupActionMenuViewModel : Models.DisposableReactiveObject
    {
        protected override void Dispose(bool disposing) { }
    }
    public abstract class CallGroupInstantActionViewModel : Models.DisposableReactiveObject
    {
        public abstract void Action();
        protected override void Dispose(bool disposing) { }
    }
}
