/*
 * Wraps one conference in a ConferenceProxy and exposes start, email, edit, duplicate and delete
 * commands, plus a factory that builds context-menu entries for them. The start command is gated
 * by the proxy's CanStart and the other four by its IsModerator, both watched through
 * WhenAnyValue. Start and delete call the conference service by Id, and email opens a mail client
 * addressed to the participants. Edit and duplicate open the add-conference dialog in Edit or New
 * mode. The view model owns the proxy and disposes it together with the commands.
 */
using CYTEREN.Domain.Services.Conference;
using CYTEREN.Domain.Services.Conference.Models;
using CYTEREN.UI.Models;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.Conferences.Entities;
using CYTEREN.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Conferences.Controls;

public class ConferenceViewModel : DisposableReactiveObject
{
    private bool _disposed;
    private readonly IOneHubConferenceService _oneHubConferenceService;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// Created once in the constructor and owned here, so Dispose releases it.
    /// </summary>
    public ConferenceProxy Conference { get; }
    /// <summary>
    /// A factory rather than a list, so each call builds new entries; they reuse the same command
    /// instances, so their enabled state follows the commands.
    /// </summary>
    public Func<List<ContextMenuEntry>> ContextMenuEntries { get; }

    #region Commands

    public ReactiveCommand<Unit, Unit> CommandStartConference { get; }
    public ReactiveCommand<Unit, Unit> CommandSendEmailToParticipants { get; }
    public ReactiveCommand<Unit, Unit> CommandEditConference { get; }
    public ReactiveCommand<Unit, Unit> CommandDuplicateConference { get; }
    public ReactiveCommand<Unit, Unit> CommandDeleteConference { get; }

    #endregion

    #region Constructor
    public ConferenceViewModel(
        OneHubConference conference,
        IOneHubConferenceService oneHubConferenceService = null,
        IDialogService dialogService = null)
    {
        // An injected service wins, and the Splat locator is the fallback only for null arguments.
        _oneHubConferenceService = oneHubConferenceService ?? Splat.Locator.Current.GetService<IOneHubConferenceService>();
        _dialogService = dialogService ?? Splat.Locator.Current.GetService<IDialogService>();
        // Commands and dialogs read the proxy rather than the raw conference passed in.
        Conference = new ConferenceProxy(conference);

        // Start has its own condition, while the other four commands share the moderator stream.
        var canStartObservable = this.WhenAnyValue(x => x.Conference.CanStart);
        var isModeratorObservable = this.WhenAnyValue(x => x.Conference.IsModerator);

        // Commands
        CommandStartConference = ReactiveCommand.CreateFromTask(StartConferenceAsync, canStartObservable);
        CommandSendEmailToParticipants = ReactiveCommand.Create(SendEmailToParticipants, isModeratorObservable);
        CommandEditConference = ReactiveCommand.Create(EditConference, isModeratorObservable);
        CommandDuplicateConference = ReactiveCommand.Create(DuplicateConference, isModeratorObservable);
        CommandDeleteConference = ReactiveCommand.CreateFromTask(DeleteConferenceAsync, isModeratorObservable);

        // Menu order is start, mail, edit, duplicate, delete, and each entry pairs a localized
        // label and icon with its command.
        ContextMenuEntries = () => new List<ContextMenuEntry>
        {
            new(Localization.LocalizationResource.ConferenceActionMenuStartConference,
                ImageManager.GetImageUri("start_conference.svg", ImageCategory.Conferences),
                CommandStartConference),
            new(Localization.LocalizationResource.ConferenceSendMail,
                ImageManager.GetImageUri("mail.svg", ImageCategory.Common),
                CommandSendEmailToParticipants),
            new(Localization.LocalizationResource.ConferencesEditConference,
                ImageManager.GetImageUri("pen.svg", ImageCategory.Common),
                CommandEditConference),
            new(Localization.LocalizationResource.ConferenceDuplicate,
                ImageManager.GetImageUri("duplicate.svg", ImageCategory.Common),
                CommandDuplicateConference),
            new(Localization.LocalizationResource.ConferencesDeleteConference,
                ImageManager.GetImageUri("trash.svg", ImageCategory.Common),
                CommandDeleteConference)
        };
    }
    #endregion

    #region Methods
    
    /// <summary>
    /// Starts a Conference.
    /// </summary>
    /// <returns>Async Task</returns>
    private async Task StartConferenceAsync() => await _oneHubConferenceService.StartConferenceAsync(Conference.Id);

    /// <summary>
    /// Opens an email client addressed to all conference participants.
    /// </summary>
    private void SendEmailToParticipants()
    {
        // Addresses are comma-joined, so participants a@x and b@y give "a@x,b@y". A participant
        // without an address adds an empty item between commas. The subject is the conference name
        // and the body is empty.
        ProcessUtils.OpenEmail(
            string.Join(",", Conference.ConferenceParticipants.Select(p => p.EmailAddress)),
            Conference.Name,
            string.Empty);
    }

    /// <summary>
    /// Switches to the conference edit view.
    /// </summary>
    private void EditConference()
    {
        // Shares the metric name with duplicate; only the second argument distinguishes the two.
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("EditManagedConference", "edit");
        ShowAddConferenceDialog(AddConferenceType.Edit);
    }

    /// <summary>
    /// Opens the conference dialog with a copy of the conference.
    /// </summary>
    private void DuplicateConference()
    {
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("EditManagedConference", "duplicate");
        // New mode is used, but the current Id and fields are still passed to the dialog.
        ShowAddConferenceDialog(AddConferenceType.New);
    }

    /// <summary>
    /// Deletes a waiting Conference.
    /// </summary>
    /// <returns>Async Task</returns>
    private async Task DeleteConferenceAsync() => await _oneHubConferenceService.DeleteConferenceAsync(Conference.Id);

    private void ShowAddConferenceDialog(AddConferenceType addConferenceType)
    {
        // Values are read from the proxy at call time, so the dialog shows the conference as it is
        // when the command runs.
        var addConferenceVM = new AddConferenceViewModel(
            Conference.Id,
            Conference.Name,
            Conference.StartTime,
            Conference.Recurrence,
            Conference.ConferenceParticipants,
            addConferenceType);

        _dialogService.Show(addConferenceVM, nameof(AddConferenceViewModel));
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // No null check is needed because the constructor always assigns the proxy.
                Conference.Dispose();
                CommandStartConference?.Dispose();
                CommandSendEmailToParticipants?.Dispose();
                CommandEditConference?.Dispose();
                CommandDuplicateConference?.Dispose();
                CommandDeleteConference?.Dispose();
            }

            _disposed = true;
        }
        
        // Runs on every call, even after this class has already disposed its own members.
        base.Dispose(disposing);
    }

    #endregion
}
