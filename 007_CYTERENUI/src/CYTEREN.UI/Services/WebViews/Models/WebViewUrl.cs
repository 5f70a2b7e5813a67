/*
 * Web view entry for a URL, shown through WebViewUrlViewModel, which can also serve as a call
 * response. When WebViewType is CallResponse, WebViewService matches CallDirection, CallState and
 * CallIdFilter against live calls and acts on CallResponseUrl according to DisplayType.
 */
namespace CYTEREN.UI.Services.WebViews.Models;

using System;
using ReactiveUI.Fody.Helpers;
using ViewModels.Widgets.WebViews;

[Serializable]
public class WebViewUrl : WebView {
    public override string Id { get; set; } = null!;
    [Reactive]
    public override string Title { get; set; } = null!;
    [Reactive]
    public override string Url { get; set; } = null!;
    public override WebViewDisplayType DisplayType { get; set; }

    [Reactive]
    public override WebViewType WebViewType { get; set; }

    public override Type ContentType => typeof(WebViewUrlViewModel);

    /// <summary>
    /// Reactive so views bound to it refresh when the call-menu flag changes.
    /// </summary>
    [Reactive]
    public bool ShowInCallMenu { get; set; }
    public string? CallResponseUrl { get; set; }
    public string? CallIdFilter { get; set; }
    /// <summary>
    /// Read by WebViewService for the CommandLine display type and passed on when the command runs.
    /// </summary>
    public bool ExecuteHidden { get; set; }
    public WebViewCallState CallState { get; set; }
    public WebViewCallDirection CallDirection { get; set; }

    /// <summary>
    /// Copies every property, the call-response settings too, into a new instance with the same Id.
    /// </summary>
    public override WebView Clone() {
        return new WebViewUrl() {
            Id = Id,
            Title = Title,
            Url = Url,
            WebViewType = WebViewType,
            DisplayType = DisplayType,
            ShowInCallMenu = ShowInCallMenu,
            CallResponseUrl = CallResponseUrl,
            CallIdFilter = CallIdFilter,
            ExecuteHidden = ExecuteHidden,
            CallState = CallState,
            CallDirection = CallDirection
        };
    }
}
