/*
 * How a web view is presented; None sits sixth, so value 0 is Widget.
 */
namespace CYTEREN.UI.Services.WebViews.Models
{
    public enum WebViewDisplayType
    {
        Widget,
        Popup,
        OpenBrowser,
        WebRequest,
        CommandLine,
        None,
        Window
    }
}
