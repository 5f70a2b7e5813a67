/*
 * Frame layout in a workspace template: grid row, column, height, width and content type, without
 * the id, filter or info that a WorkspaceFrame carries.
 */
using WorkspaceFrameContentType = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType;

namespace CYTEREN.UI.Models.Workspace
{
    [System.Serializable]
    public struct WorkspaceTemplateFrame
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public WorkspaceFrameContentType WorkspaceFrameContentType { get; set; }
    }
}
