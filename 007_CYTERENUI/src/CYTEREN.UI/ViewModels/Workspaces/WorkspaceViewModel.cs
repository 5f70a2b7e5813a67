/*
 * Wraps a workspace for the UI by turning its frames into frame view models and its icon into a
 * Uri. Both are recomputed on the main thread whenever the proxy's Frames or Icon changes. Web
 * view and door camera frames are kept only when the web view service returns a matching widget
 * web view; the others are left out of the list. The same list answers content queries raised by
 * the workspace. Dispose releases the subscriptions and the proxy.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Queue.Models;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.Queue;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Workspaces;

public class WorkspaceViewModel: DisposableReactiveObject
{
    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly CompositeDisposable _cleanUp = new();
    
    private bool _disposed;
    
    private readonly IWebViewService _webViewService;
    private readonly Workspace _workspace;

    public string Id => _workspace.Id;

    public WorkspaceProxy WorkspaceProxy { get; }
    [ObservableAsProperty] public Uri? Icon { get; } = null;
    [ObservableAsProperty] public List<WorkspaceFrameViewModel>? WorkspaceFrames { get; }

    public WorkspaceViewModel(Workspace workspace, IWebViewService? webViewService = null, IScheduler? scheduler = null)
    {
        _webViewService = CYTEREN.Domain.Utils.ValidateUtils.EnsureService(webViewService);
        _workspace = workspace;
        WorkspaceProxy = new WorkspaceProxy(workspace);

        // Only one workspace frame of each content type is currently supported!
        workspace.ContentQueryRequested.Subscribe(
            checkRequest =>
            {
                // ReSharper disable once HeapView.CaptureContext
                var workspaceFrames = WorkspaceFrames?.Where(workspaceFrame => workspaceFrame.WorkspaceFrameContentType == checkRequest.ContentType).ToList() ?? new List<WorkspaceFrameViewModel>();

                // The query completes with false when there are no frames yet, none of the
                // requested type, or two or more of it. For example, two Queue frames give false
                // even if both would satisfy the predicate.
                if (workspaceFrames.Count != 1 || workspaceFrames.FirstOrDefault() == null)
                {
                    checkRequest.CompletionSource.SetResult(false);
                }
                else
                {
                    // With exactly one match, the answer is the predicate applied to that frame's
                    // Content, which may be null.
                    checkRequest.CompletionSource.SetResult(checkRequest.Predicate(workspaceFrames.FirstOrDefault()?.Content));
                }
            }).DisposeWith(_cleanUp);

        this.WhenAnyValue(x => x.WorkspaceProxy.Icon)
            .Select(icon => ImageManager.GetImageUri(icon))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.Icon)
            .DisposeWith(_cleanUp);

        this.WhenAnyValue(x => x.WorkspaceProxy.Frames)
            .WhereNotNull()
            .Select(workspaceFrames => workspaceFrames.Select(CreateWorkspaceFrame).OfType<WorkspaceFrameViewModel>().ToList())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.WorkspaceFrames)
            .DisposeWith(_cleanUp);
    }
    
    public bool IsContentPresent(WorkspaceFrameContentType contentType)
    {
        // Checks only the first frame of the given type, and returns false while WorkspaceFrames
        // has not yet been computed.
        return WorkspaceFrames?.FirstOrDefault(x => x?.WorkspaceFrameContentType == contentType)?.Content != null;
    }

    private WorkspaceFrameViewModel? CreateWorkspaceFrame(WorkspaceFrame workspaceFrame)
    {
        switch (workspaceFrame.ContentType)
        {
            case WorkspaceFrameContentType.Queue:
                var queueWorkspaceFrameContentInfo = (QueueWorkspaceFrameContentInfo)workspaceFrame.ContentInfo;
                return new WorkspaceFrameViewModel(workspaceFrame, queueWorkspaceFrameContentInfo.QueueName);
            case WorkspaceFrameContentType.WebViewUrl:
                if (IsWebViewValid(workspaceFrame, out var webView) && webView != null)
                {
                    return new WorkspaceFrameViewModel(workspaceFrame, webView.Title);
                }
                else
                {
                    // OfType in the constructor pipeline removes a null result, so a web view
                    // frame that fails the check does not appear in WorkspaceFrames.
                    return null;
                }
            case WorkspaceFrameContentType.DoorCamera:
                if (IsWebViewValid(workspaceFrame, out var doorCam) && doorCam != null)
                {
                    return new WorkspaceFrameViewModel(workspaceFrame, doorCam.Title);
                }
                else
                {
                    return null;
                }
        }

        // Content types without a case still get a frame view model, with null passed where the
        // other cases pass a title.
        return new WorkspaceFrameViewModel(workspaceFrame, null);
    }

    private bool IsWebViewValid(WorkspaceFrame workspaceFrame, out WebView? webView)
    {
        webView = null;
        try
        {
            // A failed cast or a service exception is logged and counts as invalid. A web view
            // counts as valid only if its Id equals the requested id and it is displayed as a
            // widget.
            var id = ((WebViewWorkspaceFrameContentInfo)workspaceFrame.ContentInfo).WebViewId;
            webView = _webViewService.Get<WebView>(id);
            return webView != null && webView.Id.Equals(id) && webView.DisplayType == WebViewDisplayType.Widget;
        }
        catch (Exception e)
        {
            _logger.Error(e);
            return false;
        }
    }

    
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Disposing _cleanUp ends the content query handler and both property pipelines
                // before the proxy they observe is disposed.
                _cleanUp.Dispose();
                WorkspaceProxy.Dispose();
            }

            _disposed = true;
        }
        
        base.Dispose(disposing);
    }
}
