/*
 * Callbacks a drop target receives when a drag enters, moves over, leaves or drops, each given the
 * drop info.
 */
namespace CYTEREN.UI.Helper.DragDrop.Interfaces
{
    public interface IDropTarget
    {
        void DragEnter(IDropInfo dropInfo);

        void DragOver(IDropInfo dropInfo);

        void DragLeave(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }
}
