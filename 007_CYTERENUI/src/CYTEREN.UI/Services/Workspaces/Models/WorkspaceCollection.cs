/*
 * Serializable root holding a version number and the list of workspaces.
 */
using System.Xml.Serialization;

namespace CYTEREN.UI.Services.Workspaces.Models;

[Serializable]
public class WorkspaceCollection
{
    public int Version { get; set; }
    public List<Workspace> Items { get; set; } = [];
}
