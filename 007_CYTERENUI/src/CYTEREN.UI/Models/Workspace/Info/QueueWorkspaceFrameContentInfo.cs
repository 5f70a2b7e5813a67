using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using CYTEREN.UI.ViewModels.Widgets.Queue;

namespace CYTEREN.UI.Models.Workspace.Info;

/// <summary>
/// A class that holds information about a queue workspace frame content.
///
/// It provides the ability to restore the state of the queue workspace frame content. Sets the following properties:
/// - QueueId: The id of the queue to display.
/// - QueueName: The name of the queue to display.
/// </summary>
[Serializable]
[SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
[WorkspaceFrameContentInfo(typeof(QueueContentInfo))]
public class QueueWorkspaceFrameContentInfo : WorkspaceFrameContentInfo
{
    /// <summary>
    /// The ID of the queue to display.
    /// </summary>
    public string QueueId { get; set; }

    /// <summary>
    /// The name of the queue to display.
    /// </summary>
    public string QueueName { get; set; }
}
