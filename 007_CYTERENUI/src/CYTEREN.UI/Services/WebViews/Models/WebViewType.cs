/*
 * Web view kinds; Default is declared last, so the default value 0 is Url, not Default.
 */
namespace CYTEREN.UI.Services.WebViews.Models
{
    public enum WebViewType
    {
        Url,
        CallResponse,
        DoorCamera,
        Default
    }
}
