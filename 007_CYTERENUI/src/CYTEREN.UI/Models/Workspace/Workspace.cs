/*
 * Serializable workspace holding an id, title, icon, position, selection flag and its list of
 * frames.
 */
using System.Collections.Generic;

namespace CYTEREN.UI.Models.Workspace
{
    [System.Serializable]
    public class Workspace : IWorkspace
    {
        private const string DefaultWorkspaceIcon = "workspace_custom.svg";

        public string Id { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public int Position { get; set; }
        public bool Selected { get; set; }
        public List<WorkspaceFrame> Frames { get; set; }

        /// <summary>
        /// Gives a new workspace the default icon file, an empty non-null Frames list and Position
        /// -1 until a caller assigns them.
        /// </summary>
        public Workspace()
        {
            Icon = DefaultWorkspaceIcon;
            Frames = new List<WorkspaceFrame>();
            Position = -1;
        }
    }
}
