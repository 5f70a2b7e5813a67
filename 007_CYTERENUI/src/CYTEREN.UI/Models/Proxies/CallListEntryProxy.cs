/*
 * Wraps a UciCallListEntry as a read-only object for binding. Every property reads the wrapped
 * entry on each access, so the values follow that entry, but no PropertyChanged event is raised
 * when it changes. The proxy keeps no subscriptions, and Dispose releases nothing.
 */
using System;
using DynamicData.Binding;
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.UI.Models.Proxies
{
    public class CallListEntryProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly UciCallListEntry _uciCallListEntry;

        public string Id => _uciCallListEntry.Id;
        public string Name => _uciCallListEntry.Name;
        public string PhoneNumber => _uciCallListEntry.PhoneNumber;
        public string GroupName => _uciCallListEntry.GroupName;
        public string VoicemailId => _uciCallListEntry.VoicemailId;
        public string JabberId => _uciCallListEntry.CallerJabberId;
        public string AccountId => _uciCallListEntry.CallerAccountId;
        public string Comment => _uciCallListEntry.Comment;
        public string CommentAuthor => _uciCallListEntry.CommentAuthor;
        public string CalledBackAuthor => _uciCallListEntry.CalledBackAuthor;
        public string AnsweredBy => _uciCallListEntry.AnsweredBy;

        public bool Inbound => _uciCallListEntry.Inbound;
        public bool CalledBack => _uciCallListEntry.CalledBack;
        public bool IsGroupCall => _uciCallListEntry.IsGroupCall;
        public DateTime Timestamp => _uciCallListEntry.Timestamp;
        /// <summary>
        /// Drops the time of day from Timestamp. A call at 14:32 on a given day yields midnight of
        /// that day, so all entries from one day compare equal.
        /// </summary>
        public DateTime Date => _uciCallListEntry.Timestamp.Date;
        public DateTime CommentModified => _uciCallListEntry.CommentModified;
        public DateTime CalledBackModified => _uciCallListEntry.CalledBackModified;
        public TimeSpan Duration => _uciCallListEntry.Duration;

        public UciCallDirection CallDirection => _uciCallListEntry.CallDirection;
        public UciCallResult CallResult => _uciCallListEntry.CallResult;

        /// <summary>
        /// The entry is stored as given; a null entry only fails later, when a property is read.
        /// </summary>
        public CallListEntryProxy(UciCallListEntry uciCallListEntry)
        {
            _uciCallListEntry = uciCallListEntry;
        }

        public void Dispose()
        {
        }
    }
}
