/*
 * Manages the workspace list as a DynamicData change-set, with a selected workspace and a stream
 * of selection changes. Workspaces are addressed by string id for selection, deletion, moving,
 * visibility and lookup. Frames are searched by content type, and content actions are published
 * through a stream.
 */
using DynamicData;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.ViewModels.Widgets.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CYTEREN.UI.Services.Workspaces
{
    public interface IWorkspaceService
    {
        Workspace SelectedWorkspace { get; }

        IObservable<Workspace> SelectedWorkspaceChanged { get; }

        IObservable<WorkspaceContentAction> ContentActionRaised { get; }

        IObservable<IChangeSet<Workspace>> Connect();

        void SetSelectedWorkspace(string workspaceId);

        Workspace CreateWorkspace();

        void AddWorkspace(Workspace workspace);

        void DeleteWorkspace(string workspaceId);

        void MoveWorkspacePosition(string workspaceId, WorkspaceMoveDirection workspaceMoveDirection);

        void ChangeWorkspaceVisibility(string workspaceId, bool visible);

        Workspace FindWorkspace(string workspaceId);

        List<WorkspaceFrame> FindFrames(WorkspaceFrameContentType contentType);

        /// <summary>
        /// This overload lets the caller's predicate judge a list of frames, and the next one
        /// checks a single workspace by id; QueryFrameContentAsync instead tests IContent
        /// asynchronously.
        /// </summary>
        bool IsFrameContentPresent(WorkspaceFrameContentType contentType, Func<List<WorkspaceFrame>, bool> searchForFrame);

        bool IsFrameContentPresent(string workspaceId, WorkspaceFrameContentType contentType);

        Task<bool> QueryFrameContentAsync(string workspaceId, WorkspaceFrameContentType contentType, Func<IContent, bool> predicate);

        void RaiseContentAction(WorkspaceContentAction action);

        void SaveWorkspaces();
    }
}
