/*
 * Turns call list entries from the UCI layer into journal entries and passes comment and
 * called-back edits back to it by id. New entries arrive as call-list-changed events, and only
 * events that carry a new entry are mapped. The two static helpers are shared with the call list
 * service: ToJournalEntry builds a full entry and then calls UpdateMarks, which is also used on
 * its own to refresh entries already held.
 */
using System.Reactive.Linq;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.Domain.Services.Transcription;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Journal;

/// <summary>
/// The call list (journal) entries of the PBX: new entries as they come, their comment and their called-back mark.
/// </summary>
public class OneHubJournalService : IOneHubJournalService
{
    private readonly IUciCallListService? _uciCallListService;

    public OneHubJournalService(IUciCallListService? uciCallListService = null, IEventService? eventService = null)
    {
        _uciCallListService = uciCallListService;
        // New entries from events use Outgoing and Incoming as their direction values, unlike the
        // call list's defaults.
        JournalEntryCreated = EventReceiverObservable.Of<UciCallListChangedEvent>(EventType.UciCallListChangedEvent, eventService)
            .Where(callListChanged => callListChanged.NewEntry != null)
            .Select(callListChanged => ToJournalEntry(callListChanged.NewEntry, OneHubCallDirection.Outgoing, OneHubCallDirection.Incoming));
    }

    public IObservable<OneHubJournalEntry> JournalEntryCreated { get; }

    public Task ClearJournalEntryCommentAsync(string id) => _uciCallListService.EnsureService().ClearCommentAsync(id);

    public Task EditJournalEntryCommentAsync(string id, string comment) =>
        _uciCallListService.EnsureService().EditCommentAsync(id, comment);

    public Task ToggleJournalEntryCalledBackAsync(string id, bool isCalledBack) =>
        _uciCallListService.EnsureService().ToggleCalledBackAsync(id, isCalledBack);

    /// <summary>The entry as its readers see it: the call list compares INBOUND/OUTBOUND, the redial list Outbound, the missed-call
    /// notification of a new entry Incoming.</summary>
    internal static OneHubJournalEntry ToJournalEntry(UciCallListEntry uciCallListEntry,
        OneHubCallDirection outbound = OneHubCallDirection.OUTBOUND, OneHubCallDirection inbound = OneHubCallDirection.INBOUND)
    {
        // Only CdrMissed counts as missed and only CdrOutbound as outbound; every other result or
        // direction falls to Success or to the inbound value. Group id and name are empty for
        // calls that are not group calls.
        var journalEntry = new OneHubJournalEntry
        {
            Id = uciCallListEntry.Id,
            Name = uciCallListEntry.HasName ? uciCallListEntry.Name : string.Empty,
            AnswerType = uciCallListEntry.CallResult == UciCallResult.CdrMissed
                ? OneHubJournalEntryAnswerType.Missed
                : OneHubJournalEntryAnswerType.Success,
            CallDirection = uciCallListEntry.CallDirection == UciCallDirection.CdrOutbound ? outbound : inbound,
            Duration = uciCallListEntry.Duration,
            GroupCallAnsweredBy = uciCallListEntry.AnsweredBy,
            GroupId = uciCallListEntry.IsGroupCall ? uciCallListEntry.GroupId : string.Empty,
            GroupName = uciCallListEntry.IsGroupCall ? uciCallListEntry.GroupName : string.Empty,
            RemoteParticipant = new OneHubRemoteParticipant
            {
                Name = uciCallListEntry.HasName ? uciCallListEntry.Name : string.Empty,
                Number = uciCallListEntry.PhoneNumber,
                UserId = uciCallListEntry.CallerAccountId
            },
            StartTimestamp = uciCallListEntry.StartTime,
            VoiceMailId = uciCallListEntry.VoicemailId,
            TranscriptionId = OneHubTranscriptionSessionService.TranscriptionOf(uciCallListEntry.PhoneNumber, uciCallListEntry.Duration)
        };
        // Fills the comment and called-back mark through the same path as later updates, so a
        // fresh entry and a refreshed one agree.
        UpdateMarks(journalEntry, uciCallListEntry);
        return journalEntry;
    }

    /// <summary>Takes over what can change on an entry: its comment and its called-back mark.</summary>
    internal static void UpdateMarks(OneHubJournalEntry journalEntry, UciCallListEntry uciCallListEntry)
    {
        // On a fresh entry Comment is null, so a null comment from the server leaves it null. An
        // empty string gives a comment object with Text "" and no author or time, and any
        // non-empty text carries its author and time.
        if (journalEntry.Comment?.Text != uciCallListEntry.Comment)
        {
            journalEntry.Comment = string.IsNullOrEmpty(uciCallListEntry.Comment)
                ? new OneHubJournalComment { Text = uciCallListEntry.Comment }
                : new OneHubJournalComment
                {
                    Text = uciCallListEntry.Comment,
                    Author = uciCallListEntry.CommentAuthor,
                    Modified = uciCallListEntry.CommentModified
                };
        }

        // A missing mark counts as false. A fresh entry whose server flag is false keeps
        // CalledBack null, and a flag of true creates the mark with its author and time.
        if ((journalEntry.CalledBack?.IsCalledBack ?? false) != uciCallListEntry.CalledBack)
        {
            journalEntry.CalledBack = new OneHubJournalCalledBack
            {
                IsCalledBack = uciCallListEntry.CalledBack,
                Author = uciCallListEntry.CalledBackAuthor,
                Modified = uciCallListEntry.CalledBackModified
            };
        }
    }
}
