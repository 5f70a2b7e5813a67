/*
 * Read-only view of a workspace: its identity, title, icon, position and selection state.
 */
namespace CYTEREN.UI.Models.Workspace
{
    public interface IWorkspace
    {
        string Id { get; }

        string Title { get; }

        string Icon { get; }

        int Position { get; }

        bool Selected { get; }
    }
}
