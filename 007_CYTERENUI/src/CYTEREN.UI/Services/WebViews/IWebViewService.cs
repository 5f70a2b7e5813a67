/*
 * Keeps web views observable as a DynamicData change-set. Callers filter the views by type or by
 * excluded type, submit a type's views through Update, look a view up by id, and trigger a call
 * response for a peer number.
 */
using System;
using System.Collections.Generic;
using DynamicData;
using CYTEREN.UI.Services.WebViews.Models;

namespace CYTEREN.UI.Services.WebViews
{
    public interface IWebViewService
    {
        IObservable<IChangeSet<WebView>> Connect();

        IEnumerable<WebView> GetOfType(WebViewType webViewType);

        IEnumerable<WebView> GetExcept(WebViewType webViewType);

        void Update(IEnumerable<WebView> webViews, WebViewType webViewType);

        void TriggerCallResponse(WebViewUrl webViewUrl, string peerNumber, bool useCallerIdSource);
        
        T Get<T>(string webViewId) where T : WebView;
        
        WebView Get(string webViewId);
    }
}
