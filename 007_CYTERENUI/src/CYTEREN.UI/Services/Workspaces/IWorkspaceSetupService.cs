/*
 * Streams the attachable view models for workspace setup as a DynamicData change-set and resets
 * their active state.
 */
using System;
using DynamicData;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls;

namespace CYTEREN.UI.Services.Workspaces
{
    public interface IWorkspaceSetupService
    {
        IObservable<IChangeSet<WorkspaceSetupAttachableViewModel>> ConnectAttachable();

        void ResetAttachableActiveState();
    }
}
