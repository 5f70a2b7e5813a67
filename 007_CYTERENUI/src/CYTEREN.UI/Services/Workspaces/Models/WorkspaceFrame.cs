/*
 * Serializable grid cell of a workspace: position, span, content type, and optional filter and
 * info. As a record struct it has value equality, which Workspace.SetFrames relies on.
 */
using System.Xml.Serialization;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.Models.Workspace.Info;

namespace CYTEREN.UI.Services.Workspaces.Models;

[Serializable]
public record struct WorkspaceFrame
{
    public string? Id { get; set; }
    public int Row { get; set; }
    public int Column { get; set; }
    public int Height { get; set; }
    public int Width { get; set; }
    public WorkspaceFrameContentType ContentType { get; set; }
    public WorkspaceFrameContentFilter? ContentFilter { get; set; }
    public WorkspaceFrameContentInfo? ContentInfo { get; set; }
}
