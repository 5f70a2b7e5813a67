/*
 * Converts a UCI call-list record into a list entry by copying its identifiers, comment and
 * callback metadata, timestamps and duration. The call direction decides which side is the user's
 * own number and which is the other party shown as PhoneNumber. That number can optionally pass
 * through a phone number converter. Result and direction are mapped by ordinal position with
 * fallbacks, and any other exception leaves the entry partly filled instead of failing
 * construction.
 */
namespace CYTEREN.Domain.Models.Uci.Lists;

using de.cyteren.integration.uci.java.v30.types;

using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;

public class UciCallListEntry : ListEntry
{
    /// <summary>
    /// phoneNumberConverter may be null, in which case PhoneNumber is the trimmed number as
    /// received.
    /// </summary>
    internal UciCallListEntry(CallListEntry entry, IPhoneNumberConverterService? phoneNumberConverter = null)
    {
        // An exception anywhere in this block is swallowed, so every property after the failing
        // step keeps its default value.
        try
        {
            Id = entry.getId();
            GroupId = entry.getGroupId();
            IsGroupCall = entry.isGroupCall();
            AnsweredBy = entry.getAnsweredBy();
            Comment = entry.getComment();
            CommentAuthor = entry.getCommentAuthor();
            CommentModified = entry.getCommentModified().ConvertUciTimestampWithAdjustment();
            CalledBack = entry.isCalledBack();
            CalledBackAuthor = entry.getCalledBackAuthor();
            CalledBackModified = entry.getCalledBackModified().ConvertUciTimestampWithAdjustment();
            VoicemailId = entry.getVoicemailId();

            try
            {
                // The cast relies on UciCallResult listing its members in the same order as the
                // UCI result enum; if reading or mapping the result throws, the entry is treated
                // as missed.
                CallResult = (UciCallResult) entry.getResult()
                    .ordinal();
            }
            catch (Exception)
            {
                CallResult = UciCallResult.CdrMissed;
            }

            try
            {
                // Same ordinal mapping for direction; a failure falls back to inbound.
                CallDirection = (UciCallDirection) entry.getDirection()
                    .ordinal();
            }
            catch (Exception)
            {
                CallDirection = UciCallDirection.CdrInbound;
            }

            CallDescription = entry.getCallDescription();
            CalledNumber = entry.getCalledNumber()
                .Trim();
            CallerNumber = entry.getCallerNumber()
                .Trim();
            CallerJabberId = entry.getCallerJabberId();
            CallerAccountId = entry.getCallPartnerAccountId();
            Name = CallDescription;
            
            // For inbound calls the caller is the other party, so a call from 0301234 to 0409876
            // gets OwnNumber 0409876 and PhoneNumber 0301234; outbound and any unlisted direction
            // swap the roles.
            switch (CallDirection)
            {
                case UciCallDirection.CdrInbound:
                    Inbound = true;
                    OwnNumber = CalledNumber;
                    PhoneNumber = phoneNumberConverter?.StripOwnCountryCodeIfConfigured(CallerNumber, PhoneNumberSource.IsUciCallList) ?? CallerNumber;
                    break;

                case UciCallDirection.CdrOutbound:
                default:
                    Inbound = false;
                    OwnNumber = CallerNumber;
                    PhoneNumber = phoneNumberConverter?.StripOwnCountryCodeIfConfigured(CalledNumber, PhoneNumberSource.IsUciCallList) ?? CalledNumber;
                    break;
            }

            HasName = Name.HasName();
            StartTime = entry.getStartTime()
                .ConvertUciTimestampWithAdjustment();
            // Call entries have no separate timestamp, so the start time serves as both.
            Timestamp = StartTime;
            var durationSeconds = entry.getDuration();
            
            // We don't display "negative durations", instead we use zero duration.
            if (durationSeconds < 0)
            {
                durationSeconds = 0;
            }
            
            // After clamping, a raw duration of -3 becomes a zero TimeSpan and 75 becomes 1 minute
            // 15 seconds before being formatted.
            Duration = TimeSpan.FromSeconds(durationSeconds);
            FormattedDuration = Duration.TimespanToString();
        }
        catch (Exception)
        {
        }
    }

    public string VoicemailId { get; set; }

    public string OwnNumber { get; set; }

    public string CallDescription { get; set; }

    public bool Inbound { get; set; }

    public bool IsGroupCall { get; set; }

    public string Comment { get; set; }

    public string CommentAuthor { get; set; }

    public DateTime CommentModified { get; set; }

    public bool CalledBack { get; set; }

    public string CalledBackAuthor { get; set; }

    public DateTime CalledBackModified { get; set; }

    public string AnsweredBy { get; set; }

    public UciCallDirection CallDirection { get; set; }

    public UciCallResult CallResult { get; set; }
}
