/*
 * Workspace content action that carries a web view id and a phone number.
 */
using NLog;

namespace CYTEREN.UI.Services.Workspaces.Models;

public class CallResponseContentAction : WorkspaceContentAction
{
    public CallResponseContentAction(string webViewId, string phoneNumber)
    {
        WebViewId = webViewId;
        PhoneNumber = phoneNumber;
    }

    public string WebViewId { get; }
    public string PhoneNumber { get; }
}
