/*
 * Mirrors a OneHubConference as an object that raises property-changed events. The constructor
 * copies five values and passes each matching change stream to Track, together with a setter and
 * _cleanUp, so that the copies follow the source. Id and Recurrence read straight from the source.
 * Dispose releases _cleanUp once.
 */
using DynamicData.Binding;
using CYTEREN.Domain.Services.Conference.Models;
using CYTEREN.UI.Helper.Extensions;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace CYTEREN.UI.ViewModels.Widgets.Conferences.Entities;

public class ConferenceProxy : AbstractNotifyPropertyChanged, IDisposable
{
    private bool _disposed;
    private readonly OneHubConference _conference;
    private readonly CompositeDisposable _cleanUp = [];

    private string _name;
    public string Name
    {
        get => _name;
        set => SetAndRaise(ref _name, value);
    }

    private bool _isModerator;
    public bool IsModerator
    {
        get => _isModerator;
        set => SetAndRaise(ref _isModerator, value);
    }

    private bool _canStart;
    public bool CanStart
    {
        get => _canStart;
        set => SetAndRaise(ref _canStart, value);
    }

    private DateTime _startTime;
    public DateTime StartTime
    {
        get => _startTime;
        set => SetAndRaise(ref _startTime, value);
    }

    /// <summary>
    /// SetAndRaise compares lists by reference, so it raises a notification only when a different
    /// list instance is assigned, not when the same list's contents change.
    /// </summary>
    private List<OneHubConferenceParticipant> _conferenceParticipants;
    public List<OneHubConferenceParticipant> ConferenceParticipants
    {
        get => _conferenceParticipants;
        set => SetAndRaise(ref _conferenceParticipants, value);
    }

    /// <summary>
    /// These read straight from the wrapped conference and never raise change notifications.
    /// </summary>
    public string Id => _conference.Id;
    public OneHubRecurrence Recurrence => _conference.Recurrence;

    public ConferenceProxy(OneHubConference conference)
    {
        _conference = conference;

        Name = conference.Name;
        IsModerator = conference.IsModerator;
        CanStart = conference.CanStart;
        StartTime = conference.StartTime;
        ConferenceParticipants = conference.ConferenceParticipants;

        conference.NameChanged.Track(value => Name = value, _cleanUp);
        conference.IsModeratorChanged.Track(value => IsModerator = value, _cleanUp);
        conference.CanStartChanged.Track(value => CanStart = value, _cleanUp);
        conference.StartTimeChanged.Track(value => StartTime = value, _cleanUp);
        conference.ConferenceParticipantsChanged.Track(value => ConferenceParticipants = value, _cleanUp);
    }

    /// <summary>
    /// Later calls return early. The wrapped conference itself is not disposed.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        _cleanUp.Dispose();
        _disposed = true;
    }
}
