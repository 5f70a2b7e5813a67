/*
 * Web view kind shown by WebViewDoorCameraViewModel. It adds no fields, and its plain properties
 * raise no change notifications.
 */
using System;
using CYTEREN.UI.ViewModels.Widgets.WebViews;
using WebViewDisplayType = CYTEREN.UI.Services.WebViews.Models.WebViewDisplayType;
using WebViewType = CYTEREN.UI.Services.WebViews.Models.WebViewType;

namespace CYTEREN.UI.Models.WebViews
{
    [Serializable]
    public class WebViewDoorCamera : WebView
    {
        public override string Id { get; set; }
        public override string Title { get; set; }
        public override string Url { get; set; }
        public override WebViewDisplayType DisplayType { get; set; }
        public override WebViewType WebViewType { get; set; }
        /// <summary>
        /// Get-only, so XmlSerializer skips it; the type is fixed by the class rather than stored.
        /// </summary>
        public override Type ContentType => typeof(WebViewDoorCameraViewModel);
    }
}
