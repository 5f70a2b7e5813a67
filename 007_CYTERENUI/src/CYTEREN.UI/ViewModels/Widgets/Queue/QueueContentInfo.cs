/*
 * Wraps a queue's workspace frame info as editable content. It copies the queue id and name out
 * when constructed and writes them back whenever the frame info is read.
 */
using DynamicData.Binding;
using ReactiveUI;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.ViewModels.Widgets.Base;

namespace CYTEREN.UI.ViewModels.Widgets.Queue;

public class QueueContentInfo : ContentInfo
{
    private readonly QueueWorkspaceFrameContentInfo _workspaceFrameContentInfo;

    public QueueContentInfo(QueueWorkspaceFrameContentInfo workspaceFrameContentInfo)
    {
        _workspaceFrameContentInfo = workspaceFrameContentInfo;
        QueueId = _workspaceFrameContentInfo.QueueId;
        QueueName = _workspaceFrameContentInfo.QueueName;
    }

    public string QueueId { get; set; }

    public string QueueName { get; set; }

    /// <summary>
    /// The getter changes the wrapped info object before returning it, so each read carries the
    /// latest QueueId and QueueName set on this instance.
    /// </summary>
    public override WorkspaceFrameContentInfo WorkspaceFrameContentInfo
    {
        get
        {
            _workspaceFrameContentInfo.QueueId = QueueId;
            _workspaceFrameContentInfo.QueueName = QueueName;
            return _workspaceFrameContentInfo;
        }
    }
}
