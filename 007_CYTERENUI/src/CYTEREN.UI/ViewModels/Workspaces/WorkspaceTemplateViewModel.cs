/*
 * Presents one workspace template as a selectable item and creates a workspace from it. Running
 * CommandCreateWorkspace first signals WorkspaceCreated, then shows the setup dialog for the
 * template, and finally selects the workspace id that the setup view model reports.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NLog;
using ReactiveUI;
using SolvaRia.Utils.Utils;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup;
using System.Reactive.Disposables;
using Splat;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.WebViews;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.Domain.Utils;
using DynamicData;
using WorkspaceFrameContentType = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType;
using System.Linq.Expressions;
using CYTEREN.Utils.Extensions;
using DynamicData.Binding;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Workspace;
using System.Reactive.Concurrency;
using System.Security.RightsManagement;
using System.IO;

namespace CYTEREN.UI.ViewModels.Workspaces;

public class WorkspaceTemplateViewModel
{
    private readonly Subject<Unit> _workspaceCreatedSubject = new();

    private readonly IWorkspaceService _workspaceService;
    private readonly IDialogService _dialogService;
    private readonly WorkspaceTemplate _workspaceTemplate;

    public string Name => _workspaceTemplate.Name;

    public string Description => _workspaceTemplate.Description;

    public bool IsDefault => _workspaceTemplate.IsDefault;

    /// <summary>
    /// Recomputed from the template's icon on every read, so no Uri is cached.
    /// </summary>
    public Uri? IconUri => ImageManager.GetImageUri(_workspaceTemplate.Icon);

    /// <summary>
    /// Exposed through AsObservable so listeners can subscribe but cannot push values into the
    /// subject.
    /// </summary>
    public IObservable<Unit> WorkspaceCreated => _workspaceCreatedSubject.AsObservable();

    public ReactiveCommand<Unit, Unit> CommandCreateWorkspace { get; }

    public WorkspaceTemplateViewModel(WorkspaceTemplate workspaceTemplate,
        IWorkspaceService? workspaceService = null, IDialogService? dialogService = null)
    {
        _workspaceService = workspaceService ?? Locator.Current.GetService<IWorkspaceService>()!;
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;
        _workspaceTemplate = workspaceTemplate;

        CommandCreateWorkspace = ReactiveCommand.Create(CreateWorkspace);
    }

    private void CreateWorkspace()
    {
        Tracking.TrackMetrics("WorkspaceCreate");
        // Subscribers are notified before the dialog opens, so they react to the request to create
        // a workspace, not to a finished setup.
        _workspaceCreatedSubject.OnNext(Unit.Default);
        
        var workspaceSetupViewModel = new WorkspaceSetupViewModel(_workspaceTemplate);
        _dialogService.ShowCustom(workspaceSetupViewModel, nameof(WorkspaceSetupViewModel));
        // WorkspaceId is read only after ShowCustom returns, so the selection uses whatever id the
        // setup view model holds at that point.
        _workspaceService.SetSelectedWorkspace(workspaceSetupViewModel.WorkspaceId);
    }
}
