/*
 * Keeps the application's list of workspaces: it is loaded once on a background task at
 * construction and exposed both as a DynamicData source list for observers and as the serializable
 * collection that SaveWorkspaces writes back. Loading prefers the saved settings file, falls back
 * to a custom resource with a positive version or else the default resource, then merges in newer
 * defaults, localizes titles, repairs positions and picks a selection. Add, delete and move change
 * both the source list and the collection, keeping their items paired. Selection changes go to
 * subscribers through a one-item replay buffer.
 */
using System.Reactive.Linq;
using DynamicData;
using NLog;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.Services.Workspaces;

public class WorkspaceService : IWorkspaceService
{
    private const string SavedWorkspacesFile = "workspaces.xml";

    private const string DefaultWorkspacesFile = "Resources/Workspaces/default_workspaces.xml";

    private const string CustomWorkspacesFile = "Resources/Workspaces/custom_workspaces.xml";

    private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    /// Buffer size 1 lets a subscriber that arrives after a selection was made still receive the
    /// current workspace at once.
    /// </summary>
    private readonly ReplaySubject<Workspace> _selectedWorkspaceChanged = new(1);

    private readonly Subject<WorkspaceContentAction> _contentActionRaisedSubject = new();

    /// <summary>
    /// Holds the same Workspace instances as _workspaceCollection.Items, so every add or remove has
    /// to be applied to both.
    /// </summary>
    private readonly SourceList<Workspace> _workspaces = new();

    /// <summary>
    /// Null until LoadEffectiveWorkspaceCollection finishes; this object, including its Version, is
    /// what gets serialized on save.
    /// </summary>
    private WorkspaceCollection _workspaceCollection;

    private Workspace _selectedWorkspace;

    public Workspace SelectedWorkspace
    {
        get
        {
            return _selectedWorkspace;
        }
        private set
        {
            // Assigning the instance already held is ignored, so subscribers are never notified
            // twice for the same workspace.
            if (ReferenceEquals(_selectedWorkspace, value))
            {
                return;
            }
            _selectedWorkspace = value;
            _selectedWorkspaceChanged.OnNext(value);
        }
    }

    public IObservable<Workspace> SelectedWorkspaceChanged => _selectedWorkspaceChanged.AsObservable();

    public IObservable<WorkspaceContentAction> ContentActionRaised => _contentActionRaisedSubject.AsObservable();

    public WorkspaceService()
    {
        // Runs on a thread-pool thread, so the constructor returns before any workspace exists;
        // Connect subscribers receive them later as one added range.
        Task.Run(LoadEffectiveWorkspaceCollection);
    }

    public IObservable<IChangeSet<Workspace>> Connect()
    {
        return _workspaces.Connect();
    }

    public void SetSelectedWorkspace(string workspaceId)
    {
        // An unknown id yields null, which the private overload treats as a no-op.
        var workspace = FindWorkspace(workspaceId);
        SetSelectedWorkspace(workspace, _workspaceCollection.Items);
    }

    public Workspace CreateWorkspace()
    {
        return new Workspace
        {
            Id = CommonUtils.GetBase64EncodedGuid(),
            Title = LocalizationResource.DefaultWorkspaceTitle
        };
    }

    public void AddWorkspace(Workspace workspace)
    {
        var workspaceId = workspace.Id;
        _logger.Debug("Add workspace " + workspaceId);
        if (_workspaceCollection == null)
        {
            _logger.Warn("Can't add workspace " + workspaceId + " because the workspace collection is not initialized yet");
        }
        else
        {
            // Appends at the end: with items at positions 0, 1 and 2, the new workspace gets
            // position 3.
            workspace.Position = _workspaceCollection.Items.Count;
            _workspaces.Add(workspace);
            _workspaceCollection.Items.Add(workspace);
            // The new workspace becomes selected, which clears the Selected flag on every other
            // workspace.
            SetSelectedWorkspace(workspaceId);
        }
    }

    public void DeleteWorkspace(string workspaceId)
    {
        if (string.IsNullOrEmpty(workspaceId))
        {
            return;
        }
        var workspace = FindWorkspace(workspaceId);
        if (workspace != null)
        {
            _logger.Debug("Delete workspace " + workspaceId);
            _workspaces.Remove(workspace);
            _workspaceCollection.Items.Remove(workspace);
            // Closes the gap left by the removed item: deleting position 1 from 0..3 moves the
            // items at 2 and 3 to 1 and 2.
            ReducePositionsFrom(workspace.Position);
            // A replacement is chosen only when the deleted workspace was the selected one; with
            // no workspaces left, nothing is selected anew.
            if (workspace.Selected)
            {
                ValidateSelection(_workspaceCollection.Items);
            }
        }
    }

    public void MoveWorkspacePosition(string workspaceId, WorkspaceMoveDirection workspaceMoveDirection)
    {
        if (string.IsNullOrEmpty(workspaceId))
        {
            return;
        }
        var workspace = FindWorkspace(workspaceId);
        if (workspace == null)
        {
            return;
        }
        var currentPosition = workspace.Position;
        int newPosition;
        // Any direction other than Up moves the workspace one step toward the end.
        if (workspaceMoveDirection != WorkspaceMoveDirection.Up)
        {
            newPosition = currentPosition + 1;
        }
        else
        {
            newPosition = currentPosition - 1;
        }
        // Moving the first workspace up or the last one down is ignored.
        if (newPosition < 0 || newPosition >= _workspaces.Count)
        {
            return;
        }
        try
        {
            // Swaps positions with the workspace that currently holds the target position;
            // SingleOrDefault throws InvalidOperationException when several share it, and the
            // catch then renumbers all positions from list order instead of swapping.
            var neighbourWorkspace = FindWorkspace(newPosition);
            neighbourWorkspace?.SetPosition(currentPosition);
            workspace.SetPosition(newPosition);
        }
        catch (InvalidOperationException)
        {
            ReindexPositions();
        }
    }

    public void ChangeWorkspaceVisibility(string workspaceId, bool visible)
    {
        FindWorkspace(workspaceId)?.SetIsVisible(visible);
    }

    public Workspace FindWorkspace(string workspaceId)
    {
        // SingleOrDefault makes a duplicated id throw InvalidOperationException rather than return
        // one of the matches.
        return _workspaces.Items.SingleOrDefault((Workspace workspace) => workspace.Id.Equals(workspaceId));
    }

    public List<WorkspaceFrame> FindFrames(WorkspaceFrameContentType contentType)
    {
        return _workspaces
            .Items
            .SelectMany((Workspace workspace) => workspace.Frames)
            .Where((WorkspaceFrame workspace) => workspace.ContentType == contentType)
            .ToList();
    }

    /// <summary>
    /// The callback is invoked only with a non-empty list; a null callback yields false.
    /// </summary>
    public bool IsFrameContentPresent(WorkspaceFrameContentType contentType, Func<List<WorkspaceFrame>, bool> searchForFrame)
    {
        var frames = FindFrames(contentType);
        if (frames.Count == 0)
        {
            return false;
        }
        return searchForFrame?.Invoke(frames) == true;
    }

    public bool IsFrameContentPresent(string workspaceId, WorkspaceFrameContentType contentType)
    {
        if (string.IsNullOrEmpty(workspaceId))
        {
            return false;
        }
        var workspace = FindWorkspace(workspaceId);
        return workspace?.Frames.Any((WorkspaceFrame workspaceFrame) => workspaceFrame.ContentType == contentType) ?? false;
    }

    public async Task<bool> QueryFrameContentAsync(string workspaceId, WorkspaceFrameContentType contentType, Func<IContent, bool>? predicate)
    {
        if (string.IsNullOrEmpty(workspaceId))
        {
            return false;
        }
        var workspace = FindWorkspace(workspaceId);
        if (workspace == null)
        {
            return false;
        }
        var request = new ContentQueryRequest(contentType, predicate);
        // The result comes from whoever completes the request's CompletionSource in response to
        // the published query; this method does not finish until that happens.
        workspace.PublishContentQuery(request);
        return await request.CompletionSource.Task;
    }

    public void RaiseContentAction(WorkspaceContentAction workspaceContentAction)
    {
        // Subject keeps no history, so subscribers that attach after an action was raised never
        // receive it.
        _contentActionRaisedSubject.OnNext(workspaceContentAction);
    }

    public void SaveWorkspaces()
    {
        try
        {
            // Failures are logged and swallowed, so a failed save never reaches the caller.
            XmlUtils.SaveXmlFile(CommonUtils.GetCombinedSettingsPath(SavedWorkspacesFile), _workspaceCollection);
        }
        catch (Exception exception)
        {
            _logger.Error(exception);
        }
    }

    private void LoadEffectiveWorkspaceCollection()
    {
        var savedWorkspaceCollection = LoadSavedWorkspaceCollection();
        // The default collection is loaded even when a saved one exists, because its version
        // drives the merge in PrepareCollection.
        var defaultWorkspaceCollection = LoadDefaultWorkspaceCollection();
        if (savedWorkspaceCollection == null)
        {
            savedWorkspaceCollection = LoadCustomOrDefaultWorkspaceCollection(defaultWorkspaceCollection);
        }
        var workspaceCollection = PrepareCollection(savedWorkspaceCollection, defaultWorkspaceCollection);
        // Assigned before the source list is filled, so observers reacting to the added items
        // already find the collection in place.
        _workspaceCollection = workspaceCollection;
        _workspaces.AddRange(workspaceCollection.Items);
    }

    private WorkspaceCollection? LoadCustomOrDefaultWorkspaceCollection(WorkspaceCollection defaultWorkspaceCollection)
    {
        var workspaceCollection = LoadCustomWorkspaceCollection();
        if (workspaceCollection != null && IsWorkspaceCollectionValid(workspaceCollection))
        {
            return workspaceCollection;
        }
        // When the default collection is returned here, the same object is both arguments of
        // PrepareCollection, so EnsureLatestVersion finds equal versions and does nothing.
        return defaultWorkspaceCollection;
    }

    private WorkspaceCollection? LoadSavedWorkspaceCollection()
    {
        return XmlUtils.LoadXmlFile<WorkspaceCollection>(CommonUtils.GetCombinedSettingsPath(SavedWorkspacesFile));
    }

    private WorkspaceCollection? LoadDefaultWorkspaceCollection()
    {
        return XmlUtils.LoadXmlFile<WorkspaceCollection>(CommonUtils.GetBaseDirectoryWithArgument(DefaultWorkspacesFile));
    }

    private WorkspaceCollection? LoadCustomWorkspaceCollection()
    {
        return XmlUtils.LoadXmlFile<WorkspaceCollection>(CommonUtils.GetBaseDirectoryWithArgument(CustomWorkspacesFile));
    }

    private WorkspaceCollection PrepareCollection(WorkspaceCollection workspaceCollection, WorkspaceCollection defaultCollection)
    {
        // Merging runs first because it can insert workspaces; localization, position repair and
        // selection then act on the merged list.
        EnsureLatestVersion(workspaceCollection, defaultCollection);
        ApplyLocalization(workspaceCollection.Items);
        ValidatePositions(workspaceCollection.Items);
        ValidateSelection(workspaceCollection.Items);
        return workspaceCollection;
    }

    private void EnsureLatestVersion(WorkspaceCollection workspaceCollection, WorkspaceCollection defaultWorkspaceCollection)
    {
        // Only a strictly lower stored version triggers the merge: stored 2 with default 3 merges
        // and ends at 3, while equal versions leave the list alone.
        if (workspaceCollection.Version < defaultWorkspaceCollection.Version)
        {
            UpdateWorkspaceCollection(workspaceCollection, defaultWorkspaceCollection);
        }
    }

    private void UpdateWorkspaceCollection(WorkspaceCollection workspaceCollection, WorkspaceCollection defaultWorkspaceCollection)
    {
        foreach (var defaultWorkspace in defaultWorkspaceCollection.Items)
        {
            var existingWorkspace = workspaceCollection.Items.FirstOrDefault((Workspace w) => w.Id == defaultWorkspace.Id);
            if (existingWorkspace == null)
            {
                // A missing default is inserted at its default position when that index exists,
                // else appended: position 5 with 3 items goes to index 3.
                if (defaultWorkspace.Position >= workspaceCollection.Items.Count)
                {
                    workspaceCollection.Items.Add(defaultWorkspace);
                }
                else
                {
                    workspaceCollection.Items.Insert(defaultWorkspace.Position, defaultWorkspace);
                }
            }
            else
            {
                // A workspace whose id matches a default is replaced in place by the default
                // definition, discarding its stored state.
                workspaceCollection.Items.Replace(existingWorkspace, defaultWorkspace);
            }
        }
        // Runs after the merge so defaults dropped from the newer default file are removed too;
        // the version is copied last so the merge is not repeated on the next load.
        RemoveObsoleteDefaultWorkspaces(workspaceCollection, defaultWorkspaceCollection);
        workspaceCollection.Version = defaultWorkspaceCollection.Version;
    }

    private void RemoveObsoleteDefaultWorkspaces(WorkspaceCollection workspaceCollection, WorkspaceCollection defaultWorkspaceCollection)
    {
        var defaultIds = defaultWorkspaceCollection.Items.Select((Workspace w) => w.Id).ToHashSet();
        // Only IsDefault workspaces are candidates, so user-created ones survive; the ToList
        // snapshot allows removal from the list being filtered.
        foreach (var item in workspaceCollection.Items.Where((Workspace w) => w.IsDefault && !defaultIds.Contains(w.Id)).ToList())
        {
            workspaceCollection.Items.Remove(item);
        }
    }

    private bool IsWorkspaceCollectionValid(WorkspaceCollection workspaceCollection)
    {
        return workspaceCollection.Version > 0;
    }

    private void ApplyLocalization(List<Workspace> workspaces)
    {
        foreach (var item in workspaces)
        {
            if (item.Title.HasLocalizationIdentifier())
            {
                // The title minus its prefix is the resource key; an empty or missing lookup
                // leaves the title as stored.
                var text = LocalizationResource.ResourceManager.GetString(item.Title.RemoveLocalizationPrefix());
                item.SetTitle(string.IsNullOrEmpty(text) ? item.Title : text);
            }
        }
    }

    private void ValidatePositions(List<Workspace> workspaces)
    {
        var positions = workspaces.Select((Workspace workspace) => workspace.Position).ToList();
        var count = workspaces.Count;
        // All positions are rewritten to list indexes when any is -1 or any repeats, e.g. [0, 2,
        // 2] becomes [0, 1, 2]; gaps such as [0, 5] pass unchanged.
        if (!IsPositionDefined(positions) || !IsPositionUniq(positions, count))
        {
            for (var i = 0; i < count; i++)
            {
                workspaces[i].SetPosition(i);
            }
        }
    }

    private void ValidateSelection(List<Workspace> workspaces)
    {
        // The first workspace flagged Selected wins, else the first in list order; an empty list
        // leaves the selection untouched.
        var workspace = workspaces.Where((Workspace workspace) => workspace.Selected).ToList().FirstOrDefault() ?? workspaces.FirstOrDefault();
        if (workspace != null)
        {
            SetSelectedWorkspace(workspace, workspaces);
        }
    }

    private void ReducePositionsFrom(int startPosition)
    {
        // Decrements every position above startPosition over a snapshot of the collection.
        var list = _workspaceCollection.Items.ToList();
        int count = _workspaceCollection.Items.Count;
        for (var i = 0; i < count; i++)
        {
            var workspace = list[i];
            if (workspace.Position > startPosition)
            {
                workspace.SetPosition(workspace.Position - 1);
            }
        }
    }

    private bool IsPositionDefined(IEnumerable<int> workspacesPositions)
    {
        // -1 marks a workspace whose position was never set.
        return workspacesPositions.All((int position) => position != -1);
    }

    private bool IsPositionUniq(IEnumerable<int> workspacesPositions, int countWorkspaces)
    {
        return workspacesPositions.Distinct().Count() == countWorkspaces;
    }

    private void ReindexPositions()
    {
        // Rebuilds positions purely from list order, used when positions are ambiguous.
        var count = _workspaceCollection.Items.Count;
        for (var i = 0; i < count; i++)
        {
            _workspaceCollection.Items[i].SetPosition(i);
        }
    }

    private void SetSelectedWorkspace(Workspace? workspace, IEnumerable<Workspace> workspaces)
    {
        // Flags are updated before the property is set, so subscribers notified by the setter
        // already see consistent Selected flags.
        if (workspace != null && !ReferenceEquals(workspace, SelectedWorkspace))
        {
            UpdateSelectedWorkspace(workspace, workspaces);
            SelectedWorkspace = workspace;
        }
    }

    private void UpdateSelectedWorkspace(Workspace selectedWorkspace, IEnumerable<Workspace> workspaces)
    {
        // Clearing every flag first leaves the target as the only selected workspace among those
        // passed in.
        foreach (var workspace in workspaces)
        {
            workspace.SetSelected(false);
        }
        selectedWorkspace.SetSelected(true);
    }

    private Workspace FindWorkspace(int position)
    {
        // SingleOrDefault throws when two workspaces share the position; MoveWorkspacePosition
        // catches this.
        return _workspaceCollection.Items.SingleOrDefault((Workspace workspace) => workspace.Position == position);
    }
}
