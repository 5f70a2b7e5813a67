/*
 * Holds one participant row while a conference is edited. It is built from one of three sources: a
 * directory user with a chosen number, an existing conference participant, or a free-form name,
 * number and email. Identity fields are set once by the constructors, and only the moderator and
 * call-on-start flags are reactive and settable. The delete command does not remove the row
 * itself. It pushes a signal on RemoveRequested so that the owning list can remove the row.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Conference.Models;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.UI.Models;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.UI.ViewModels.Widgets.Conferences.Controls;

public class ConferenceParticipantViewModel : DisposableReactiveObject
{
    private bool _disposed;
    [Reactive] public bool IsModerator { get; set; }
    [Reactive] public bool CallOnStart { get; set; }
    public string ParticipantId { get; private set; }
    public string UserId { get; private set; }
    public string Name { get; private set; }
    public string Number { get; private set; }
    public string Email { get; private set; }
    /// <summary>
    /// Is true for directory users, passed through for existing participants, and false for
    /// free-form entries.
    /// </summary>
    public bool IsEligibleForModerator { get; private set; }

    /// <summary>
    /// Stays private so only this row's delete command can raise removal; outsiders see it only
    /// through RemoveRequested.
    /// </summary>
    private readonly Subject<Unit> _removeRequestedSubject = new();
    public IObservable<Unit> RemoveRequested => _removeRequestedSubject.AsObservable();
    public ReactiveCommand<Unit, Unit> CommandDeleteParticipant { get; }

    /// <summary>
    /// Every public constructor chains here, so the delete command always exists.
    /// </summary>
    private ConferenceParticipantViewModel()
    {
        CommandDeleteParticipant = ReactiveCommand.Create(() => _removeRequestedSubject.OnNext(Unit.Default));
    }

    /// <summary>
    /// ParticipantId stays null because a directory user is not yet a participant, and CallOnStart
    /// keeps its default of false.
    /// </summary>
    public ConferenceParticipantViewModel(OneHubUser user, string number, bool isModerator) : this()
    {
        UserId = user.Id;
        // Formats the name last name first, so FirstName "Jane" and LastName "Doe" give "Doe,
        // Jane".
        Name = $"{user.LastName}, {user.FirstName}";
        Number = number;
        Email = user.EmailAddress;
        
        IsModerator = isModerator;
        IsEligibleForModerator = true;
    }
    
    public ConferenceParticipantViewModel(OneHubConferenceParticipant participant, bool isEligibleForModerator) : this()
    {
        ParticipantId = participant.ParticipantId;
        UserId = participant.UserId;
        Name = participant.DisplayName;
        Number = participant.PhoneNumber;
        Email = participant.EmailAddress;
        IsModerator = participant.IsModerator;
        CallOnStart = participant.CallOnStart;
        IsEligibleForModerator = isEligibleForModerator;
    }

    /// <summary>
    /// UserId and ParticipantId stay null and IsModerator stays false.
    /// </summary>
    public ConferenceParticipantViewModel(string name, string number, string email) : this()
    {
        Name = name;
        Number = number;
        Email = email;
        IsEligibleForModerator = false;
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // The subject is released before the command that feeds it.
                _removeRequestedSubject?.Dispose();
                CommandDeleteParticipant?.Dispose();
            }

            _disposed = true;
        }
        
        base.Dispose(disposing);
    }
}
