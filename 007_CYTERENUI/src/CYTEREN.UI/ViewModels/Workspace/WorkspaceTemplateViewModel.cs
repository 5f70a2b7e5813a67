/*
 * Presents one workspace template in a list and offers a command that creates a workspace from it.
 * Running the command builds a WorkspaceSetupViewModel from the template, records a tracking event
 * and awaits the setup dialog. After the dialog returns, it selects the workspace whose Id the
 * setup view model reports.
 */
using System.Threading.Tasks;
using ReactiveUI;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using Splat;
using System;
using System.Reactive;

namespace CYTEREN.UI.ViewModels.Workspace
{
    public class WorkspaceTemplateViewModel
    {
        #region Dependency Injection

        private readonly IWorkspaceService _workspaceService;
        private readonly IDialogService _dialogService;

        #endregion

        #region Declaration

        private readonly WorkspaceTemplate _workspaceTemplate;

        #endregion

        #region Properties

        public string Name => _workspaceTemplate.Name;
        public string Description => _workspaceTemplate.Description;
        public bool IsDefault => _workspaceTemplate.IsDefault;
        /// <summary>
        /// Recomputed on every read by passing the template's Icon to ImageManager.
        /// </summary>
        public Uri IconUri => ImageManager.GetIconUri(_workspaceTemplate.Icon);
        public ReactiveCommand<Unit, Unit> CommandCreateWorkspace { get; }

        #endregion

        public WorkspaceTemplateViewModel(WorkspaceTemplate workspaceTemplate, IWorkspaceService workspaceService = null, IDialogService dialogService = null)
        {
            _workspaceService = workspaceService ?? Locator.Current.GetService<IWorkspaceService>();
            _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

            _workspaceTemplate = workspaceTemplate;

            // CreateFromTask runs CreateWorkspaceAsync asynchronously, and ReactiveCommand cannot
            // be executed again while a run is still in progress.
            CommandCreateWorkspace = ReactiveCommand.CreateFromTask(CreateWorkspaceAsync);
        }

        #region Methods

        private async Task CreateWorkspaceAsync()
        {
            // A new setup view model is built for each command run, so no dialog state carries
            // over between runs.
            var workspaceSetupViewModel = new WorkspaceSetupViewModel(_workspaceTemplate);

            TrackingUtils.TrackEvent(TrackedEvent.CreateWorkspace);
            await OpenWorkspaceSetupDialog(workspaceSetupViewModel);
        }

        /// <summary>
        /// Selection happens only after the dialog task completes, and it uses whatever WorkspaceId
        /// the setup view model holds at that point.
        /// </summary>
        private async Task OpenWorkspaceSetupDialog(WorkspaceSetupViewModel workspaceSetupViewModel)
        {
            await _dialogService.OpenDialogAsync(workspaceSetupViewModel);
            _workspaceService.SetSelectedWorkspace(workspaceSetupViewModel.WorkspaceId);
        }

        #endregion
    }
}
