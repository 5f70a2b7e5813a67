/*
 * Abstract base for a configured web view; XmlInclude lets XmlSerializer write and read a list of
 * WebView holding either derived type, and ContentType names the view model that shows it.
 */
namespace CYTEREN.UI.Services.WebViews.Models;

using System.Xml.Serialization;
using ReactiveUI;

[Serializable]
[XmlInclude(typeof(WebViewUrl))]
[XmlInclude(typeof(WebViewDoorCamera))]
public abstract class WebView : ReactiveObject {
    public abstract string Id { get; set; }
    public abstract string Title { get; set; }
    public abstract string Url { get; set; }
    public abstract WebViewDisplayType DisplayType { get; set; }
    public abstract WebViewType WebViewType { get; set; }
    public abstract Type ContentType { get; }
    public abstract WebView Clone();
}
