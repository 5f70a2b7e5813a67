/*
 * Backs a popup that lists workspace templates and offers creation of a new workspace. Each
 * template from the template service becomes a WorkspaceTemplateViewModel. When any of them
 * reports a created workspace, or when the create command runs, ClosePopupChanged emits so the
 * view can close the popup. Dispose releases the subject, the merged subscription and the command.
 */
using NLog;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup;
using CYTEREN.UI.ViewModels.Workspaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CYTEREN.UI.Services.Workspaces.Models;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels
{
    public class CreateWorkspaceViewModel : DisposableReactiveObject
    {
        private readonly IDialogService _dialogService;
        private readonly IDisposable _workspaceTemplatesSubscription;
        /// <summary>
        /// Kept private, so only this class can emit; outside code sees it only as an observable.
        /// </summary>
        private readonly Subject<Unit> _closePopupSubject = new();
        private bool _disposed;

        public IObservable<Unit> ClosePopupChanged => _closePopupSubject.AsObservable();

        /// <summary>
        /// Filled once by ToList in the constructor, so later changes to the service's collection
        /// don't show up here.
        /// </summary>
        public List<WorkspaceTemplateViewModel> WorkspaceTemplates { get; }

        public ReactiveCommand<Unit, Unit> CreateWorkspaceCommand { get; }

        public CreateWorkspaceViewModel(
            IWorkspaceTemplateService workspaceTemplateService = null,
            IDialogService dialogService = null)
        {
            _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

            workspaceTemplateService = ValidateUtils.EnsureService(workspaceTemplateService);
            WorkspaceTemplates = workspaceTemplateService.TemplateCollection.Items
                .Select(workspaceTemplate => new WorkspaceTemplateViewModel(workspaceTemplate))
                .ToList();

            // Merges every template's WorkspaceCreated stream into one close signal; with zero
            // templates it never emits.
            _workspaceTemplatesSubscription = WorkspaceTemplates.Select(t => t.WorkspaceCreated)
                .Merge()
                .Subscribe(_ => _closePopupSubject.OnNext(Unit.Default));

            CreateWorkspaceCommand = ReactiveCommand.Create(CreateWorkspace);
        }

        private void CreateWorkspace()
        {
            // Records the metric before the popup closes and the dialog opens.
            Tracking.TrackMetrics("WorkspaceCreate");
            //Close popup before we show the dialog
            _closePopupSubject.OnNext(Unit.Default);
            // The setup view model is created with an empty string argument and shown as a custom
            // dialog that a background click can dismiss.
            var viewModel = new WorkspaceSetupViewModel(string.Empty);
            _dialogService.ShowCustom(viewModel, nameof(WorkspaceSetupViewModel), false, dismissOnBackgroundClick: true);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The subject is disposed before the subscription that feeds it.
                    _closePopupSubject?.Dispose();
                    _workspaceTemplatesSubscription?.Dispose();
                    CreateWorkspaceCommand?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
