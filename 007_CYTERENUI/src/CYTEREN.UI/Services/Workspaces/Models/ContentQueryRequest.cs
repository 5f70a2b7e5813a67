/*
 * Asks workspace content of one type to test itself with a predicate; the completion source lets
 * the asker await a true or false answer.
 */
using CYTEREN.UI.ViewModels.Widgets.Base;

namespace CYTEREN.UI.Services.Workspaces.Models;

public class ContentQueryRequest
{
    public ContentQueryRequest(WorkspaceFrameContentType contentType, Func<IContent, bool> predicate)
    {
        ContentType = contentType;
        Predicate = predicate;
        CompletionSource = new TaskCompletionSource<bool>();
    }

    public WorkspaceFrameContentType ContentType { get; }

    public Func<IContent, bool> Predicate { get; }

    public TaskCompletionSource<bool> CompletionSource { get; }
}
