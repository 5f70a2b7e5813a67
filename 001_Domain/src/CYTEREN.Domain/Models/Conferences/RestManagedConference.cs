/*
 * Client-side model of a conference managed through the REST API. It can be built from a summary
 * alone or from a summary plus full details. The UI can edit it with Update, then turn it back
 * into a ManagedConference with GetManagedConference for sending. The caller's user id is kept so
 * that IsModerator can be recomputed whenever the participants change. Clone makes a shallow copy
 * with its Id reset to 0.
 */
using IO.Swagger.Model;
using CYTEREN.Domain.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using CYTEREN.Localization;

namespace CYTEREN.Domain.Models.Conferences;

public class RestManagedConference : ICloneable
{
    /// <summary>
    /// The caller's user id. It is matched against participant UserId values to decide IsModerator.
    /// </summary>
    private readonly int? _userId;
    /// <summary>
    /// Set only by Update and passed out through GetManagedConference; it stays null until Update
    /// is called.
    /// </summary>
    private string _emailBody;

    public int Id { get; private set; }
    public string Name { get; private set; }
    public RestOccurence Occurrence { get; private set; }
    public DateTime StartTime { get; private set; }
    public List<ManagedConferenceParticipant> Participants { get; private set; }
    public bool IsModerator { get; private set; }

    public bool IsOccurenceMultiple { get; }

    public bool IsAlive { get; }
    public bool IsActive { get; }
    /// <summary>
    /// True only for a moderator when the conference is neither running nor terminated.
    /// </summary>
    public bool CanStart => IsModerator && !IsActive && IsAlive;

    /// <summary>
    /// Defaults for a conference that has not been created yet: Id 0, a one-time occurrence, and a
    /// start time five minutes from now.
    /// </summary>
    public RestManagedConference()
    {
        Id = 0;
        Name = LocalizationResource.ConferencesDefaultConferenceName;
        Occurrence = RestOccurence.Once;
        StartTime = DateTime.Now + new TimeSpan(0, 5, 0);
        Participants = new List<ManagedConferenceParticipant>();
        IsAlive = false;
        IsActive = false;
        IsOccurenceMultiple = false;
        IsModerator = false;
    }

    /// <summary>
    /// Built from the summary only, so there are no participants, the occurrence is Once and
    /// IsModerator is false. A missing start time becomes timestamp 0 before conversion.
    /// </summary>
    internal RestManagedConference(ManagedConferenceSummary conferenceSummary, int? userId)
    {
        _userId = userId;
        Id = conferenceSummary.ConferenceId ?? default;
        Name = conferenceSummary.Name;
        Occurrence = RestOccurence.Once;
        StartTime = TimeUtils.JavaTimeStampToLocalDateTime(conferenceSummary.StartTime ?? 0);
        Participants = new List<ManagedConferenceParticipant>();
        IsAlive = !(conferenceSummary.IsTerminated ?? default);
        IsActive = conferenceSummary.IsActive ?? default;
        IsOccurenceMultiple = false;
        IsModerator = false;
    }

    /// <summary>
    /// Name, occurrence, start time and participants come from the details, while liveness and the
    /// active flag come from the summary.
    /// </summary>
    internal RestManagedConference(ManagedConferenceSummary conferenceSummary, ManagedConference managedConference, int? userId)
    {
        _userId = userId;
        Id = managedConference.ConferenceId ?? default;
        Name = managedConference.Name;
        // The occurrence enums are converted by their numeric values.
        Occurrence = (RestOccurence)managedConference.Occurrence;
        StartTime = TimeUtils.JavaTimeStampToLocalDateTime(managedConference.StartTime ?? 0);
        Participants = managedConference.Participants;
        IsAlive = !(conferenceSummary.IsTerminated ?? default);
        IsActive = conferenceSummary.IsActive ?? default;
        IsOccurenceMultiple = Occurrence != RestOccurence.Once;
        // False when no participant has the caller's user id or when that participant's
        // IsModerator is null.
        IsModerator = managedConference.Participants.FirstOrDefault(x => x.UserId == userId)?.IsModerator
                      ?? default;
    }

    /// <summary>
    /// Replaces the editable fields and keeps the participants list by reference. IsAlive and
    /// IsActive are get-only and do not change.
    /// </summary>
    public void Update(string conferenceName, RestOccurence occurence, List<ManagedConferenceParticipant> conferenceParticipants, DateTime startDate, string emailBody)
    {
        _emailBody = emailBody;
        Name = conferenceName;
        Occurrence = occurence;
        Participants = conferenceParticipants;
        StartTime = startDate;
        IsModerator = conferenceParticipants.FirstOrDefault(x => x.UserId == _userId)?.IsModerator
                      ?? default;
    }

    public ManagedConference GetManagedConference()
    {
        return new ManagedConference(Id, Name, Occurrence: (ManagedConference.OccurrenceEnum)Occurrence,
            StartTime: TimeUtils.ToJavaTimeStamp(StartTime), Participants: Participants)
        {
            EMailBody = _emailBody
        };
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the copy shares the Participants list with the
    /// original. Its Id is 0, the same value the parameterless constructor gives.
    /// </summary>
    public object Clone()
    {
        var m = (RestManagedConference)MemberwiseClone();
        m.Id = 0;
        return m;
    }
}
