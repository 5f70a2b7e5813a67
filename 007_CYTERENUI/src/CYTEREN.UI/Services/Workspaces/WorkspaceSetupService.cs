/*
 * Builds, on a background task at construction, the list of content view model types the workspace
 * setup dialog can attach, found by scanning the executing assembly with reflection, and exposes
 * that list as a DynamicData change stream. ResetAttachableActiveState clears IsActive on each
 * entry.
 */
using DynamicData;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.Queue;
using CYTEREN.UI.ViewModels.Widgets.WebViews;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace CYTEREN.UI.Services.Workspaces;

public class WorkspaceSetupService : IWorkspaceSetupService
{
    private readonly SourceList<WorkspaceSetupAttachableViewModel> _attachableViewModels = new();

    public IObservable<IChangeSet<WorkspaceSetupAttachableViewModel>> ConnectAttachable()
    {
        return _attachableViewModels.Connect();
    }

    public WorkspaceSetupService()
    {
        // The constructor returns before scanning ends; subscribers receive the entries later as
        // one added range.
        Task.Run(SetAttachable);
    }

    public void ResetAttachableActiveState()
    {
        foreach (var attachableViewModel in _attachableViewModels.Items)
        {
            attachableViewModel.IsActive = false;
        }
    }

    private void SetAttachable()
    {
        var range = from contentType in Assembly.GetExecutingAssembly().GetTypes().Where(IsTypeAttachable)
            select new WorkspaceSetupAttachableViewModel(contentType);
        _attachableViewModels.AddRange(range);
    }

    /// <summary>
    /// A type qualifies when it is not an interface, implements IContent and does not derive from
    /// one of the excluded view models.
    /// </summary>
    private bool IsTypeAttachable(Type type)
    {
        if (type.IsInterface)
        {
            return false;
        }
        if (!typeof(IContent).IsAssignableFrom(type))
        {
            return false;
        }
        if (IsBaseClass(type))
        {
            return false;
        }
        return true;
    }

    private bool IsBaseClass(Type type)
    {
        // Excludes these three view models and every type derived from them.
        return typeof(WebViewUrlViewModel).IsAssignableFrom(type) || typeof(WebViewDoorCameraViewModel).IsAssignableFrom(type) || typeof(QueueViewModel).IsAssignableFrom(type);
    }
}
