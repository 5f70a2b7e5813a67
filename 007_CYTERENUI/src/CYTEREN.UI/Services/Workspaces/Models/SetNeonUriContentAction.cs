/*
 * Workspace content action that carries one Uri.
 */
using NLog;

namespace CYTEREN.UI.Services.Workspaces.Models;

public class SetNeonUriContentAction : WorkspaceContentAction
{
    public SetNeonUriContentAction(Uri uri)
    {
        Uri = uri;
    }

    public Uri Uri { get; }
}
