namespace CYTEREN.UI.Models.Workspace
{
    /// <summary>A frame of a workspace (its view model).</summary>
    public interface IWorkspaceFrame
    {
    }
}
