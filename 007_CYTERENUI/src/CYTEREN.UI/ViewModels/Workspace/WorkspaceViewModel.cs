/*
 * Wraps one workspace's display state (title, icon, position, selection) and its frames as
 * reactive properties, and lets callers find a frame's content by content type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Utils;
using WorkspaceFrameContentType = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType;

namespace CYTEREN.UI.ViewModels.Workspace;

public class WorkspaceViewModel : ReactiveObject
{
    [Reactive] public string Title { get; set; }
    [Reactive] public Uri Icon { get; set; }
    [Reactive] public bool Selected { get; set; }
    [Reactive] public int Position { get; set; }
    [Reactive] public List<WorkspaceFrameViewModel> WorkspaceFrames { get; set; }
    public string Id { get; }

    public WorkspaceViewModel(IWorkspace workspace, List<WorkspaceFrameViewModel> workspaceFrames)
    {
        // A null or empty workspace id is replaced by a newly generated base64-encoded GUID
        // string.
        Id = string.IsNullOrEmpty(workspace.Id) ? CommonUtils.GetBase64EncodedGuid() : workspace.Id;
        Icon = ImageManager.GetIconUri(workspace.Icon);
        Position = workspace.Position;
        Title = workspace.Title;
        Selected = workspace.Selected;
        WorkspaceFrames = workspaceFrames;
    }

    public bool IsContentPresent(WorkspaceFrameContentType contentType)
    {
        // Only the first frame of the given type counts; the result is false when WorkspaceFrames
        // is null, no frame matches, or that frame's Content is null.
        return WorkspaceFrames?.FirstOrDefault(x => x.WorkspaceFrameContentType == contentType)?.Content != null;
    }

    public TViewModel GetContent<TViewModel>(WorkspaceFrameContentType contentType)
    {
        // Returns null for a reference-type TViewModel when nothing matches, and the cast throws
        // when the content has another type.
        return (TViewModel) WorkspaceFrames?.FirstOrDefault(x => x.WorkspaceFrameContentType == contentType)?.Content;
    }
}
