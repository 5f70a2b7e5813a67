/*
 * Wraps one journal entry for binding. Name, comment and callback fields are copied once in the
 * constructor and then kept current by subscriptions to the entry's change streams. Identifiers,
 * call timing and direction are read straight from the wrapped entry on each access. Every setter
 * goes through SetAndRaise, so bound views get PropertyChanged only when a value actually differs.
 * The subscriptions share one composite that Dispose releases, and after that later entry changes
 * no longer reach the proxy.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using ReactiveUI.Validation.Helpers;
using CYTEREN.Domain;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.UI.Helper.Extensions;

namespace CYTEREN.UI.Models.Proxies;

public sealed class JournalEntryProxy : AbstractNotifyPropertyChanged, IDisposable
{
   private bool _disposed;

   /// <summary>
   /// Source entry for every read-only property below; those properties re-read it on each access
   /// and never raise change notifications of their own.
   /// </summary>
   private readonly OneHubJournalEntry _journalEntry;

   public string Comment
   {
      get => field;
      set => SetAndRaise(ref field, value);
   }

   public string CommentAuthor
   {
      get => field;
      set => SetAndRaise(ref field, value);
   }

   public string CalledBackAuthor
   {
      get => field;
      set => SetAndRaise(ref field, value);
   }

   public DateTime CommentModified
   {
      get => field;
      set => SetAndRaise(ref field, value);
   }

   public DateTime CalledBackModified
   {
      get => field;
      set => SetAndRaise(ref field, value);
   }

   public bool HasComment
   {
      get => field;
      set => SetAndRaise(ref field, value);
   }

   public bool IsCalledBack
   {
      get => field;
      set => SetAndRaise(ref field, value);
   }

   public string Name
   {
      get => field;
      set => SetAndRaise(ref field, value);
   }

   public string Id => _journalEntry.Id;

   public string UserId => _journalEntry.RemoteParticipant.UserId;

   public string JabberId => _journalEntry.ChatId;

   public string GroupId => _journalEntry.GroupId;

   public string VoicemailId => _journalEntry.VoiceMailId;

   public string TranscriptionId => _journalEntry.TranscriptionId;

   public string PhoneNumber => _journalEntry.RemoteParticipant.Number;
   public string Date => _journalEntry.StartTimestamp.ToString("M");
   public string Time => _journalEntry.StartTimestamp.ToString("t");
   /// <summary>
   /// h, m and s are the TimeSpan hour, minute and second components, so 01:02:03 shows as "1h 2m
   /// 3s"; the pattern has no days part.
   /// </summary>
   public string Duration => _journalEntry.Duration.ToString(@"h'h'\ m'm'\ s's'");
   public string AnsweredBy => _journalEntry.GroupCallAnsweredBy;
   public string GroupName => _journalEntry.GroupName;
   public DateTime Timestamp => _journalEntry.StartTimestamp;

   public OneHubCallDirection CallDirection => _journalEntry.CallDirection;
   /// <summary>
   /// Derived on each read: a null or empty answerer counts as unanswered.
   /// </summary>
   public bool IsAnswered => !string.IsNullOrEmpty(AnsweredBy);
   public bool HasVoicemail => !string.IsNullOrEmpty(VoicemailId);
   public bool IsGroupCall => !string.IsNullOrEmpty(_journalEntry.GroupId);
   public bool Inbound => _journalEntry.CallDirection == OneHubCallDirection.INBOUND;

   private readonly CompositeDisposable _cleanUp = [];

   internal JournalEntryProxy(OneHubJournalEntry journalEntry)
   {
      _journalEntry = journalEntry;
      Name = journalEntry.Name;
      Comment = journalEntry.Comment?.Text;
      CommentAuthor = journalEntry.Comment?.Author;
      CalledBackAuthor = journalEntry.CalledBack?.Author;
      // A missing comment or callback record leaves the timestamps at the Unix epoch and
      // IsCalledBack false, while the text and author fields stay null.
      CommentModified = journalEntry.Comment?.Modified ?? DateTime.UnixEpoch;
      CalledBackModified = journalEntry.CalledBack?.Modified ?? DateTime.UnixEpoch;
      IsCalledBack = journalEntry.CalledBack?.IsCalledBack ?? false;
      // Null or "" gives false, so a comment record with empty text still counts as no comment.
      HasComment = !string.IsNullOrEmpty(journalEntry.Comment?.Text);

      // Each handler is given _cleanUp, the composite that Dispose releases.
      journalEntry.NameChanged.Track(value => Name = value, _cleanUp);
      journalEntry.CommentChanged.Track(value =>
      {
         Comment = value.Text;
         CommentAuthor = value.Author;
         CommentModified = value.Modified;
         // Recomputed here too so HasComment stays in step with Comment after later edits.
         HasComment = !string.IsNullOrEmpty(value.Text);
      }, _cleanUp);
      journalEntry.CalledBackChanged.Track(value =>
      {
         IsCalledBack = value.IsCalledBack;
         CalledBackAuthor = value.Author;
         CalledBackModified = value.Modified;
      }, _cleanUp);
   }

   public void Dispose()
   {
      // The guard makes a second Dispose call a no-op.
      if (_disposed)
         return;

      _cleanUp?.Dispose();
      _disposed = true;
   }
}
