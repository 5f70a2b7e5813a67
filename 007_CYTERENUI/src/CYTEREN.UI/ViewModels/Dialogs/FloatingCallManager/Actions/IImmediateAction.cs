namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions;

/// <summary>A call action that is carried out at once when chosen (it opens no menu, unlike <see cref="ISelectableAction"/>).</summary>
public interface IImmediateAction : ICallActionViewModel
{
}
