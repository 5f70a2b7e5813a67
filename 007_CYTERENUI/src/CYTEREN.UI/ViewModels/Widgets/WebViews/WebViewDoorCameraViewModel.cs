/*
 * Shows a live door camera image inside a workspace widget. While the view model is active,
 * ContentInfo's WebViewId is looked up in the web view service to get a WebViewDoorCamera. Each
 * non-null Url of that camera opens a new door camera reader, and the reader's bitmap stream
 * becomes CameraImage. The previous reader and bitmap subscription are disposed before a new
 * reader connects. All of them are also tied to the activation disposable, so deactivation stops
 * the stream.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using SolvaRia.DoorCam;
using SolvaRia.DoorCam.utils;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.ViewModels.Widgets.Base;

namespace CYTEREN.UI.ViewModels.Widgets.WebViews;

public class WebViewDoorCameraViewModel : WidgetViewModel, IContentInfo<WebViewContentInfo>, IActivatableViewModel, IDisposable
{
    private IDoorCamReader _doorCamReader;

    [Reactive]
    public WebViewContentInfo ContentInfo { get; set; }

    /// <summary>
    /// Because of the cast, assigning any ContentInfo other than a WebViewContentInfo through the
    /// interface throws InvalidCastException.
    /// </summary>
    Base.ContentInfo Base.IContentInfo.ContentInfo
    {
        get => ContentInfo;
        set => ContentInfo = (WebViewContentInfo)value;
    }

    [ObservableAsProperty]
    public WebViewDoorCamera? WebViewDoorCamera { get; }

    [ObservableAsProperty]
    public ImageSource? CameraImage { get; }

    public ViewModelActivator Activator { get; } = new ViewModelActivator();
    
    /// <summary>
    /// Static registration data for the widget: content type DoorCamera in the WebView group, 4
    /// wide by 6 high by default and at least 4 wide by 3 high.
    /// </summary>
    public static AttachableInfo? AttachableInfo { get; } = new()
    {
        Title = null,
        IconName = null,
        WorkspaceFrameContentType = WorkspaceFrameContentType.DoorCamera,
        AttachableGroup = AttachableGroup.WebView,
        AttachableType = AttachableType.Window,
        WorkspaceFrameContentFilterType = null,
        WorkspaceFrameContentInfoType = typeof(WebViewContentInfo),
        DefaultHeight = 6,
        DefaultWidth = 4,
        MinimalHeight = 3,
        MinimalWidth = 4
    };
    
    public WebViewDoorCameraViewModel(IWebViewService? webViewService = null, IScheduler? scheduler = null)
    {
        Tracking.TrackMetrics("WidgetType", "DoorCam");
        webViewService ??= Locator.Current.GetService<IWebViewService>();

        this.WhenActivated(disposable =>
        {
            // A null ContentInfo and any id the service does not resolve are dropped, so
            // WebViewDoorCamera keeps its last value instead of becoming null.
            this.WhenAnyValue(x => x.ContentInfo)
                .WhereNotNull()
                .Select(contentInfo => webViewService?.Get<WebViewDoorCamera>(contentInfo.WebViewId))
                .WhereNotNull()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.WebViewDoorCamera)
                .DisposeWith(disposable);

            IDisposable? newWritableBitmapDisposable = null;

            this.WhenAnyValue(x => x.WebViewDoorCamera.Url)
                .WhereNotNull()
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .Subscribe(url =>
                {
                    newWritableBitmapDisposable?.Dispose();
                    _doorCamReader?.Dispose();
                    
                    string chosenSourceMethod;
                    // The scheme check only picks the metric label: "MJPEG", "RTSP" or "Other".
                    // The same ConnectDoorCam call runs in every case.
                    if (url.IsMjpegUri())
                    {
                       chosenSourceMethod = "MJPEG";
                    }
                    else if (url.IsRtspUri())
                    {
                        chosenSourceMethod = "RTSP";
                    }
                    else
                    {
                        chosenSourceMethod = "Other";
                    }
                    Tracking.TrackMetrics("DoorLineSource", chosenSourceMethod);

                    // dispose in predefined disposable == this dispose function
                    _doorCamReader = DoorCamReader.ConnectDoorCam(url);
                    _doorCamReader.DisposeWith(disposable);

                    newWritableBitmapDisposable = _doorCamReader.WritableBitmapChanged.WhereNotNull()
                        .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                        .ToPropertyEx(this, x => x.CameraImage)
                        .DisposeWith(disposable);
                })
                .DisposeWith(disposable);
        });
    }
}
