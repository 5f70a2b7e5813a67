/*
 * Web view entry for a door camera, shown through WebViewDoorCameraViewModel; it has no
 * call-response settings.
 */
namespace CYTEREN.UI.Services.WebViews.Models;

using System;
using ReactiveUI.Fody.Helpers;
using ViewModels.Widgets.WebViews;

[Serializable]
public class WebViewDoorCamera : WebView {
    public override string Id { get; set; } = null!;
    public override string Title { get; set; } = null!;

    /// <summary>
    /// Only Url carries [Reactive], so changing it raises ReactiveUI change notifications; the
    /// other properties change silently.
    /// </summary>
    [Reactive]
    public override string Url { get; set; } = null!;
    public override WebViewDisplayType DisplayType { get; set; }


    public override WebViewType WebViewType { get; set; }

    public override Type ContentType => typeof(WebViewDoorCameraViewModel);

    /// <summary>
    /// Builds a new instance with the same five values, Id included, so edits to the copy leave the
    /// original untouched.
    /// </summary>
    public override WebView Clone() {
        return new WebViewDoorCamera() {
            Id = Id,
            Title = Title,
            Url = Url,
            WebViewType = WebViewType,
            DisplayType = DisplayType
        };
    }
}
