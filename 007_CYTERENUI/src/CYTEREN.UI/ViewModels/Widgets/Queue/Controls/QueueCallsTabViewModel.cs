/*
 * Base class for the queue call tabs; each subclass supplies its tab Title.
 */
using CYTEREN.UI.Models;

namespace CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

public abstract class QueueCallsTabViewModel : DisposableReactiveObject
{
    #region Public Properties

    public abstract string Title { get; }

    #endregion
}
