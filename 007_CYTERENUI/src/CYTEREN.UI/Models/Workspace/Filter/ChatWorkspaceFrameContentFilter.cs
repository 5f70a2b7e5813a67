using System;
using System.Diagnostics.CodeAnalysis;
using CYTEREN.UI.ViewModels.Widgets.Chat;

namespace CYTEREN.UI.Models.Workspace.Filter
{
    /// <summary>
    /// A class that holds filter information for a chat.
    ///
    /// It provides the ability to restore the state of the chat.
    /// </summary>
    [Serializable]
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    [WorkspaceFrameContentFilter(typeof(ChatFilterViewModel))]
    public class ChatWorkspaceFrameContentFilter : WorkspaceFrameContentFilter
    {
    }
}
