/*
 * Callbacks a drag origin implements: a check whether a drag may start, the start itself, and
 * notices of a drop, a finished operation or a cancellation.
 */
using System.Windows;

namespace CYTEREN.UI.Helper.DragDrop.Interfaces
{
    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);

        bool CanStartDrag(IDragInfo dragInfo);

        void Dropped(IDropInfo dropInfo);

        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);

        void DragCancelled();
    }
}
