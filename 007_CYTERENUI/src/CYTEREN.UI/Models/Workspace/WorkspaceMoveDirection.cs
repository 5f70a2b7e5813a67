/*
 * Direction for moving a workspace one step in order, as taken by
 * IWorkspaceService.MoveWorkspacePosition.
 */
namespace CYTEREN.UI.Models.Workspace
{
    public enum WorkspaceMoveDirection
    {
        Up,
        Down
    }
}
