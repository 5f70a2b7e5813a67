/*
 * Web view kind shown by WebViewUrlViewModel, adding call-related settings to the base fields.
 * Only Title and Url carry [Reactive], so ReactiveUI.Fody weaves change notifications into those
 * two alone; changes to the other properties are not announced.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.UI.ViewModels.Widgets.WebViews;
using WebViewCallDirection = CYTEREN.UI.Services.WebViews.Models.WebViewCallDirection;
using WebViewCallState = CYTEREN.UI.Services.WebViews.Models.WebViewCallState;
using WebViewDisplayType = CYTEREN.UI.Services.WebViews.Models.WebViewDisplayType;
using WebViewType = CYTEREN.UI.Services.WebViews.Models.WebViewType;

namespace CYTEREN.UI.Models.WebViews
{
    [Serializable]
    public class WebViewUrl : WebView
    {
        public override string Id { get; set; }
        [Reactive] public override string Title { get; set; }
        [Reactive] public override string Url { get; set; }
        public override WebViewDisplayType DisplayType { get; set; }
        public override WebViewType WebViewType { get; set; }
        /// <summary>
        /// Get-only, so it is not serialized; it comes back from the concrete type after
        /// deserialization.
        /// </summary>
        public override Type ContentType => typeof(WebViewUrlViewModel);
        public string CallResponseUrl { get; set; }
        public string CallIdFilter { get; set; }
        public bool ShowInCallMenu { get; set; }
        public bool ExecuteHidden { get; set; }
        public WebViewCallState CallState { get; set; }
        public WebViewCallDirection CallDirection { get; set; }
    }
}
