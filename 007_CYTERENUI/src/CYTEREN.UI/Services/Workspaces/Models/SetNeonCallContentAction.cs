/*
 * Workspace content action that carries one NeonCall object.
 */
using CYTEREN.UI.Models.WebViewApi;
using NLog;

namespace CYTEREN.UI.Services.Workspaces.Models;

public class SetNeonCallContentAction : WorkspaceContentAction
{
    public SetNeonCallContentAction(NeonCall neonCall)
    {
        NeonCall = neonCall;
    }

    public NeonCall NeonCall { get; }
}
