using CYTEREN.UI.Models.Workspace.Info;

namespace CYTEREN.UI.ViewModels.Widgets.Base
{
    /// <summary>
    /// Stellt informationen zum Inhalt bereit
    /// </summary>
    public abstract class ContentInfo : CYTEREN.UI.Models.DisposableReactiveObject
    {
        /// <summary>
        /// Gibt die aktuelle workspace frame inhalt info zurück
        /// </summary>
        /// <value>Aktuelle workspace frame inhalt info</value>
        public abstract WorkspaceFrameContentInfo WorkspaceFrameContentInfo { get; }
    }
}
