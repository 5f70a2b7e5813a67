/*
 * Value-type template for a workspace, holding its frames; copies of it share the same frames
 * list.
 */
using System.Collections.Generic;

namespace CYTEREN.UI.Models.Workspace
{
    [System.Serializable]
    public struct WorkspaceTemplate
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public bool IsDefault { get; set; }
        public List<WorkspaceTemplateFrame> WorkspaceTemplateFrames { get; set; }
    }
}
