/*
 * Serializable frame layout for a template: grid position, span and content type, without id or
 * content data.
 */
using System.Xml.Serialization;

namespace CYTEREN.UI.Services.Workspaces.Models;

[Serializable]
public struct WorkspaceTemplateFrame
{
    public int Row { get; set; }
    public int Column { get; set; }
    public int Height { get; set; }
    public int Width { get; set; }
    public WorkspaceFrameContentType ContentType { get; set; }
}
