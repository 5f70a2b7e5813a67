/*
 * Base for workspace content actions; Handled records whether an action was dealt with.
 */
namespace CYTEREN.UI.Services.Workspaces.Models;

public abstract class WorkspaceContentAction
{
    public bool Handled { get; set; }
}
