/*
 * Value-type description of one frame in a workspace: its grid row, column and size, plus the
 * content type, filter and info for that content.
 */
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.Models.Workspace.Info;
using WorkspaceFrameContentType = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType;

namespace CYTEREN.UI.Models.Workspace
{
    [System.Serializable]
    public struct WorkspaceFrame
    {
        public string Id { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public WorkspaceFrameContentType WorkspaceFrameContentType { get; set; }
        public WorkspaceFrameContentFilter WorkspaceFrameContentFilter { get; set; }
        public WorkspaceFrameContentInfo WorkspaceFrameContentInfo { get; set; }
    }
}
