/*
 * Exposes the workspace template collection as a read-only property.
 */
using CYTEREN.UI.Services.Workspaces.Models;

namespace CYTEREN.UI.Services.Workspaces
{
    public interface IWorkspaceTemplateService
    {
        WorkspaceTemplateCollection TemplateCollection { get; }
    }
}
