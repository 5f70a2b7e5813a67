/*
 * Offers edit, duplicate and delete actions for whichever conference entry is currently selected
 * in a details pane. The conference service and dialog service come from the constructor or, when
 * left null, from the Splat locator. All three commands are enabled only while the selected
 * entry's conference reports IsModerator. Edit and duplicate both build an add-conference dialog
 * view model from the selected conference's current fields and differ only in the mode they pass,
 * while delete goes straight to the service by Id. Disposal releases the three commands.
 */
using CYTEREN.Domain.Services.Conference;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Entities;
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.UI.Models;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.Conferences.Controls;

public class ConferenceDetailsViewModel : DisposableReactiveObject
{
    private readonly IOneHubConferenceService _oneHubConferenceService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Guards Dispose so the commands are released only on the first call.
    /// </summary>
    private bool _disposed;

    #region Bindable Properties

    /// <summary>
    /// Raises change notifications, so replacing the selection makes the can-execute stream read
    /// the new entry's IsModerator.
    /// </summary>
    [Reactive] public ConferenceViewModel SelectedEntryViewModel { get; set; }

    #endregion

    #region Commands

    public ReactiveCommand<Unit, Unit> CommandEditConference { get; }
    public ReactiveCommand<Unit, Unit> CommandDuplicateConference { get; }
    public ReactiveCommand<Unit, Unit> CommandDeleteConference { get; }

    #endregion

    #region Constructor

    public ConferenceDetailsViewModel(
        IOneHubConferenceService oneHubConferenceService = null,
        IDialogService dialogService = null)
    {
        // A passed-in service takes precedence, and the locator is consulted only when the
        // argument is null.
        _oneHubConferenceService = oneHubConferenceService ?? Splat.Locator.Current.GetService<IOneHubConferenceService>();
        _dialogService = dialogService ?? Splat.Locator.Current.GetService<IDialogService>();

        // Observables
        var canExecuteObservable = this
            .WhenAnyValue(x => x.SelectedEntryViewModel.Conference.IsModerator);

        // Commands
        CommandEditConference = ReactiveCommand.Create(EditConference, canExecuteObservable);
        // All three commands share one can-execute stream, so they are enabled and disabled
        // together.
        CommandDuplicateConference = ReactiveCommand.Create(DuplicateConference, canExecuteObservable);
        // Delete is created from a task, so the command stays executing until the service call
        // finishes.
        CommandDeleteConference = ReactiveCommand.CreateFromTask(DeleteConferenceAsync, canExecuteObservable);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Switches to the conference edit view.
    /// </summary>
    private void EditConference()
    {
        // Edit and duplicate log under the same metric name and are told apart only by the second
        // argument.
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("EditManagedConference", "edit");
        ShowAddConferenceDialog(AddConferenceType.Edit);
    }

    /// <summary>
    /// Opens the conference dialog with a copy of the conference.
    /// </summary>
    private void DuplicateConference()
    {
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("EditManagedConference", "duplicate");
        // The dialog gets the same Id and data as the selected conference but runs in New mode
        // rather than Edit mode.
        ShowAddConferenceDialog(AddConferenceType.New);
    }

    /// <summary>
    /// Deletes a waiting Conference.
    /// </summary>
    /// <returns>Async Task</returns>
    private async Task DeleteConferenceAsync() =>
        await _oneHubConferenceService.DeleteConferenceAsync(SelectedEntryViewModel.Conference.Id);

    private void ShowAddConferenceDialog(AddConferenceType addConferenceType)
    {
        // Reads the selection at call time, so the dialog reflects whatever entry is selected when
        // the command runs.
        var currentConference = SelectedEntryViewModel.Conference;

        var addConferenceVM = new AddConferenceViewModel(
            currentConference.Id,
            currentConference.Name,
            currentConference.StartTime,
            currentConference.Recurrence,
            currentConference.ConferenceParticipants,
            addConferenceType);

        // The dialog is looked up by the view model's type name.
        _dialogService.Show(addConferenceVM, nameof(AddConferenceViewModel));
    }

    protected override void Dispose(bool disposing)
    {
        // Repeated calls skip the command disposal but still reach base.Dispose each time.
        if (!_disposed)
        {
            if (disposing)
            {
                CommandEditConference?.Dispose();
                CommandDuplicateConference?.Dispose();
                CommandDeleteConference?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
