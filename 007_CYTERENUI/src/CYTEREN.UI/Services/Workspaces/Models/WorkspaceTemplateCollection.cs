/*
 * Serializable root list of workspace templates.
 */
using System.Xml.Serialization;

namespace CYTEREN.UI.Services.Workspaces.Models;

[Serializable]
public class WorkspaceTemplateCollection
{
    public List<WorkspaceTemplate> Items { get; set; } = [];
}
