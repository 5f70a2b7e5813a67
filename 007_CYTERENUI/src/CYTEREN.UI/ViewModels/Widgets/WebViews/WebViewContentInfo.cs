/*
 * Wraps a web view frame's content info and exposes its WebViewId as an editable property. Reading
 * WorkspaceFrameContentInfo writes the current value back into the wrapped object, so edits reach
 * it only on that read.
 */
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.ViewModels.Widgets.Base;

namespace CYTEREN.UI.ViewModels.Widgets.WebViews;

public class WebViewContentInfo : ContentInfo
{
    private WebViewWorkspaceFrameContentInfo _workspaceFrameContentInfo;

    public WebViewContentInfo(WebViewWorkspaceFrameContentInfo workspaceFrameContentInfo)
    {
        _workspaceFrameContentInfo = workspaceFrameContentInfo;
        WebViewId = _workspaceFrameContentInfo.WebViewId;
    }

    public string WebViewId { get; set; }

    public override WorkspaceFrameContentInfo WorkspaceFrameContentInfo
    {
        get
        {
            _workspaceFrameContentInfo.WebViewId = WebViewId;
            return _workspaceFrameContentInfo;
        }
    }
}
