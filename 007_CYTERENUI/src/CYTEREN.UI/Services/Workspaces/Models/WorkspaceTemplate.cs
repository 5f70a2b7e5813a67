/*
 * Serializable template giving a workspace's name, description, icon, default flag and frame
 * layout; Name and Description may hold localization keys.
 */
using System.Xml.Serialization;

namespace CYTEREN.UI.Services.Workspaces.Models;

[Serializable]
public class WorkspaceTemplate
{
    public string Name { get; set; } = null!;
    public string Description { get; set; } = null!;
    public string Icon { get; set; } = null!;
    public bool IsDefault { get; set; }
    public List<WorkspaceTemplateFrame> Frames { get; set; } = [];
}
