/*
 * Integration tests for alice's lists: the call list with its journal comments and called-back
 * marks, voicemails, the outgoing fax queue with the fax list, and audio records. SetUp logs alice
 * in through the base class and keeps her UCI call requests. It registers five UCI list services
 * in Splat's Locator and waits until all of them are connected. Tests place and hang up calls with
 * those requests and act on Pbx.State directly, for example to answer a call or change a user's
 * number. They then build list services without arguments, load a filter, and wait on the
 * DynamicData change sets through WaitForAsync until the expected entries appear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

using DynamicData;

using NAudio.Wave;

using NUnit.Framework;

using de.cyteren.integration.uci.java.v30.messages.requests;

using Splat;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.AudioRecord;
using CYTEREN.Domain.Services.AudioRecord.Models;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Fax;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Journal;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Voicemail;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// The list side of the newer layer against the PBX stand-in: call list, voicemails, faxes and audio records of alice.
    /// </summary>
    [TestFixture]
    public class OneHubListsTests : PbxStandInTests
    {
        /// <summary>
        /// Upper bound for every awaited observable and for the SpinWait in Call.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Alice's call requests, used by Call, HangUp, monitor and transferToVoicemailBox.
        /// </summary>
        private UciCallRequests _uciCallRequests;

        [SetUp]
        public async Task SetUp()
        {
            var (eventService, uciConnectionService) = await LogInAliceAsync(Timeout);
            // The proxy hands out its request object by type, so it is cast back to
            // UciCallRequests.
            _uciCallRequests = (UciCallRequests)uciConnectionService.UciProxy.getRequests(typeof(UciCallRequests));

            var uciCallListService = new UciCallListService(uciConnectionService, eventService);
            var uciVoicemailListService = new UciVoicemailListService(uciConnectionService, eventService);
            var uciFaxService = new UciFaxService(uciConnectionService, eventService);
            var uciFaxListService = new UciFaxListService(uciConnectionService, eventService);
            var uciMonitorListService = new UciMonitorListService(uciConnectionService, eventService);
            // Registered under their interfaces; the list and journal services in the tests are
            // built without being handed any UCI service.
            Locator.CurrentMutable.RegisterConstant<IUciCallListService>(uciCallListService);
            Locator.CurrentMutable.RegisterConstant<IUciVoicemailListService>(uciVoicemailListService);
            Locator.CurrentMutable.RegisterConstant<IUciFaxService>(uciFaxService);
            Locator.CurrentMutable.RegisterConstant<IUciFaxListService>(uciFaxListService);
            Locator.CurrentMutable.RegisterConstant<IUciMonitorListService>(uciMonitorListService);
            // Each IsConnected becomes a task for its first true value, with its own Timeout;
            // WhenAll fails if any one of the five does not connect in time.
            await Task.WhenAll(new[] { uciCallListService.IsConnected, uciVoicemailListService.IsConnected, uciFaxService.IsConnected,
                uciFaxListService.IsConnected, uciMonitorListService.IsConnected }.Select(isConnected => isConnected.FirstAsync(connected => connected).Timeout(Timeout).ToTask()));
        }

        [Test]
        public async Task EndedCallIsInTheCallListAndTakesAComment()
        {
            // The call is placed, answered and ended before the list is loaded, so its entry has
            // to come from the stored history.
            HangUp(CallBob(answer: true));

            using var callListService = new CallListService();
            callListService.Load(new CallListFilter(CallFolder.All, TimeFilter.Today, GroupFilter.All), clear: true);
            // Waits until the snapshot holds exactly one entry; a jump straight from 0 to 2
            // entries would time out instead.
            var entry = (await WaitForAsync(callListService.Connect(), entries => entries.Count == 1)).Single();
            await new OneHubJournalService().EditJournalEntryCommentAsync(entry.Id, "call back on Monday");
            // The comment is set through a separate journal service, so Items is polled every 100
            // ms until the single entry carries a comment; SingleOrDefault tolerates an empty list
            // between polls.
            var comment = await Observable.Interval(TimeSpan.FromMilliseconds(100))
                .Select(_ => callListService.Items.SingleOrDefault()?.Comment)
                .FirstAsync(changed => changed != null).Timeout(Timeout);

            // These assertions read the entry captured before the comment was set.
            Assert.AreEqual("202", entry.RemoteParticipant.Number);
            Assert.AreEqual(OneHubJournalEntryAnswerType.Success, entry.AnswerType);
            Assert.AreEqual("call back on Monday", comment.Text);
            Assert.AreEqual("Alice Example", comment.Author);
        }

        [Test]
        public async Task IncomingAndOutgoingEntriesAreReadWithTheirDirections()
        {
            // Subscribed before any call is made. Take(2).ToList collects the first two created
            // entries in arrival order, and ToTask starts the subscription at once so neither is
            // missed.
            var created = new OneHubJournalService().JournalEntryCreated.Take(2).ToList().Timeout(Timeout).ToTask();
            using var callListService = new CallListService();
            callListService.Load(new CallListFilter(CallFolder.All, TimeFilter.Today, GroupFilter.All), clear: true);

            HangUp(CallBob(answer: true));
            // Bob calls alice's number 201 over his own session, which gives her an incoming
            // entry.
            var bobsCalls = await LogInBobAsync();
            bobsCalls.hangupCall(Call(bobsCalls, "201", answer: true));

            var entries = await WaitForAsync(callListService.Connect(), entries => entries.Count == 2);
            // AreEquivalent ignores order for the list entries, while the created events must
            // arrive with alice's outgoing call before bob's incoming one.
            CollectionAssert.AreEquivalent(new[] { OneHubCallDirection.OUTBOUND, OneHubCallDirection.INBOUND },
                entries.Select(entry => entry.CallDirection));
            // Of the two calls only alice's outgoing one is listed as a redial.
            var redial = (await WaitForAsync(callListService.ConnectRedials(), redials => redials.Count == 1)).Single();
            Assert.AreEqual(OneHubCallDirection.Outbound, redial.CallDirection);
            CollectionAssert.AreEqual(new[] { OneHubCallDirection.Outgoing, OneHubCallDirection.Incoming },
                (await created).Select(entry => entry.CallDirection));
        }

        [Test]
        public async Task RemovedCommentLeavesTheListUpdating()
        {
            HangUp(CallBob(answer: true));
            using var callListService = new CallListService();
            callListService.Load(new CallListFilter(CallFolder.All, TimeFilter.Today, GroupFilter.All), clear: true);
            var entry = (await WaitForAsync(callListService.Connect(), entries => entries.Count == 1)).Single();
            var journalService = new OneHubJournalService();
            await journalService.EditJournalEntryCommentAsync(entry.Id, "call back on Monday");
            // Waiting until the entry shows the comment first means the texts recorded below start
            // from a known state.
            await entry.CommentChanged.FirstAsync(comment => comment?.Text == "call back on Monday").Timeout(Timeout);
            // the call list's row takes the text of each comment as it changes
            var texts = new List<string>();
            // Records the text of every comment the entry pushes from here on; disposing the
            // subscription at the end of the test stops it.
            using var row = entry.CommentChanged.Subscribe(comment => texts.Add(comment.Text));

            // After the comment is cleared a second call is made, and the test waits for two
            // entries, so the list still updates. The last recorded text must then be null or
            // empty.
            await journalService.ClearJournalEntryCommentAsync(entry.Id);
            HangUp(CallBob(answer: true));

            await WaitForAsync(callListService.Connect(), entries => entries.Count == 2);
            Assert.IsTrue(string.IsNullOrEmpty(texts.Last()));
        }

        [Test]
        public async Task CalledBackEntryIsMarkedThenDeleted()
        {
            HangUp(CallBob(answer: true));

            using var callListService = new CallListService();
            callListService.Load(new CallListFilter(CallFolder.All, TimeFilter.Today, GroupFilter.All), clear: true);
            var entry = (await WaitForAsync(callListService.Connect(), entries => entries.Count == 1)).Single();
            await new OneHubJournalService().ToggleJournalEntryCalledBackAsync(entry.Id, true);
            // Switch re-subscribes to CalledBackChanged of the single entry in each new snapshot,
            // so a replaced entry object is still followed; the ?. tolerates a null value.
            var calledBack = await callListService.Connect().ToCollection()
                .Select(entries => entries.Single().CalledBackChanged).Switch()
                .FirstAsync(changed => changed?.IsCalledBack == true).Timeout(Timeout);

            // The called-back mark carries the logged-in user's display name as its author.
            Assert.AreEqual("Alice Example", calledBack.Author);

            // The wait is started before the delete, so a quick removal is not missed.
            var emptied = WaitForAsync(callListService.Connect(), entries => entries.Count == 0);
            await callListService.DeleteEntryAsync(entry.Id);
            await emptied;
        }

        [Test]
        public async Task CallListSearchTermKeepsOnlyMatchingEntries()
        {
            HangUp(CallBob(answer: true));
            // The second call goes to 203 and is hung up without being answered.
            HangUp(_uciCallRequests.placeCallWithPhone("203", string.Empty, string.Empty));

            using var callListService = new CallListService();
            // "203" is the search term, given as the fifth filter argument; only the call to 203
            // must remain.
            callListService.Load(new CallListFilter(CallFolder.All, TimeFilter.Today, GroupFilter.All, ListSort.Default, "203"), clear: true);
            var entry = (await WaitForAsync(callListService.Connect(), entries => entries.Count == 1)).Single();

            Assert.AreEqual("203", entry.RemoteParticipant.Number);
        }

        [Test]
        public async Task GroupFilterOfAGroupLeavesOutTheOwnCalls()
        {
            HangUp(CallBob(answer: true));

            using var ownCalls = new CallListService();
            // The Own filter shows alice's call, which proves the entry exists before the group
            // query.
            ownCalls.Load(new CallListFilter(CallFolder.All, TimeFilter.Today, GroupFilter.Own), clear: true);
            await WaitForAsync(ownCalls.Connect(), entries => entries.Count == 1);
            var groupCalls = new CallListFilter(CallFolder.All, TimeFilter.Today, new GroupFilter("g1", "Sales"));

            // The group list is requested straight from a UciCallListService, using the filter's
            // derived values, offset 0 and its RequestCount. Alice's own call must not appear for
            // group g1.
            Assert.IsEmpty(await new UciCallListService().GetCallListAsync(groupCalls.EndDate, groupCalls.StartDate, groupCalls.Direction,
                groupCalls.CallResult, groupCalls.GroupId, groupCalls.SortBy, groupCalls.UciOrderDirection, 0, groupCalls.RequestCount));
        }

        [Test]
        public async Task VoicemailLeftForAliceIsListedHeardAndDeleted()
        {
            var oneHubVoicemailService = new OneHubVoicemailService();
            using var voicemailService = new VoicemailService();
            // Bob's leg stays in the mailbox for 2 s before the call is ended.
            var voicemail = await LeaveVoicemailAsync(oneHubVoicemailService, voicemailService, TimeSpan.FromSeconds(2));
            Assert.AreEqual(OneHubVoicemailFolder.Inbox, voicemail.VoicemailFolder);
            // The duration comes back as mm:ss text, so 2 s reads "00:02".
            Assert.AreEqual("00:02", voicemail.Duration, "bob stayed 2 s in the mailbox");
            // The downloaded file is read as WAV, and its length must be exactly the 2 s spent in
            // the mailbox.
            using (var audio = new WaveFileReader(await oneHubVoicemailService.DownloadVoiceMailFileAsync(voicemail.Id)))
            {
                Assert.AreEqual(TimeSpan.FromSeconds(2), audio.TotalTime);
            }

            // The move is checked twice: first on the listed entry's own folder stream, then by
            // asking the server for the folder.
            await voicemailService.MoveEntryAsync(voicemail.Id, OneHubVoicemailFolder.Active);
            await voicemail.VoiceMailFolderChanged.FirstAsync(folder => folder == OneHubVoicemailFolder.Active).Timeout(Timeout);
            Assert.AreEqual(OneHubVoicemailFolder.Active, await oneHubVoicemailService.GetVoiceMailFolderAsync(voicemail.Id));

            // Started before the delete, so the emptied list is caught.
            var deleted = WaitForAsync(voicemailService.Connect(), entries => entries.Count == 0);
            await voicemailService.DeleteEntryAsync(voicemail.Id);
            await deleted;
        }

        [Test]
        public async Task HeardVoicemailMovedToPrivateIsListedInTheArchiveAndMovedBack()
        {
            var oneHubVoicemailService = new OneHubVoicemailService();
            using var voicemailService = new VoicemailService();
            var voicemail = await LeaveVoicemailAsync(oneHubVoicemailService, voicemailService);
            await voicemailService.MoveEntryAsync(voicemail.Id, OneHubVoicemailFolder.Active);
            await voicemail.VoiceMailFolderChanged.FirstAsync(folder => folder == OneHubVoicemailFolder.Active).Timeout(Timeout);

            // the detail screen offers "Move to private" for a message not in Private, and moves one not in Old to Old
            Assert.AreNotEqual(OneHubVoicemailFolder.Private, voicemail.VoicemailFolder);
            await voicemailService.MoveEntryAsync(voicemail.Id, OneHubVoicemailFolder.Old);
            using var archive = new VoicemailService();
            // A second service, loaded with the Archive folder, must list the voicemail just
            // moved.
            archive.Load(new VoicemailsFilter(VoicemailFolder.Archive, TimeFilter.All, GroupFilter.All, ListSort.Default), true);
            var archived = (await WaitForAsync(archive.Connect(), entries => entries.Count == 1)).Single();

            // for a message in Private it offers "Move to Voicemail", and moves one in Old to Deleted
            Assert.AreEqual(OneHubVoicemailFolder.Private, archived.VoicemailFolder);
            // The request to move the archived message to Deleted must end with the message back
            // in Inbox, both on the entry and on the server.
            await archive.MoveEntryAsync(archived.Id, OneHubVoicemailFolder.Deleted);
            await archived.VoiceMailFolderChanged.FirstAsync(folder => folder == OneHubVoicemailFolder.Inbox).Timeout(Timeout);
            Assert.AreEqual(OneHubVoicemailFolder.Inbox, await oneHubVoicemailService.GetVoiceMailFolderAsync(voicemail.Id));
        }

        [Test]
        public async Task QueuedFaxIsSentListedForItsTargetAndReportedWithItsPages()
        {
            // The reporter is registered only in this test, where a ResultOutputPath asks for a
            // report file.
            Locator.CurrentMutable.RegisterConstant<IFaxReporterService>(new FaxReporterService());
            // Removes a queue saved by an earlier run, so the queue starts empty.
            DeleteSavedFaxQueue();
            var document = Path.Combine(Path.GetTempPath(), $"fax-{Guid.NewGuid()}.pdf");
            var report = Path.ChangeExtension(document, ".csv");
            // Minimal PDF text holding two page objects; the report must show "2/2" pages.
            const string twoPages = "%PDF-1.4 1 0 obj << /Type /Pages /Count 2 >> 2 0 obj << /Type /Page >> 3 0 obj << /Type /Page >>";
            File.WriteAllText(document, twoPages);

            using var faxListService = new FaxListService();
            faxListService.Load(new FaxListFilter(FaxFolder.Inbox, TimeFilter.All, GroupFilter.All, ListSort.Default), true);
            var faxQueueService = new FaxQueueService();
            // Alice faxes her own number 201, so the fax lands in her own inbox under her name.
            // DeleteTemporaryFile asks for the document to be removed after sending.
            var queuedFax = new QueuedFax { FaxNumber = "201", FilePath = document, DeleteTemporaryFile = true, ResultOutputPath = report };
            // Started before Enqueue, so the queue emptying after sending is not missed.
            var queueEmptied = WaitForAsync(faxQueueService.Connect(), queued => queued.Count == 0);
            faxQueueService.Enqueue(queuedFax);

            var fax = (await WaitForAsync(faxListService.Connect(), entries => entries.Count == 1)).Single();
            await queuedFax.StateChanged.FirstAsync(state => state == OneHubOutgoingFaxState.SentSuccessful).Timeout(Timeout);
            await queueEmptied;

            Assert.AreEqual(OneHubFaxFolder.Unread, fax.FaxFolder);
            Assert.AreEqual("Alice Example", fax.Name);
            // The downloaded fax must have exactly the text that was sent.
            Assert.AreEqual(twoPages, File.ReadAllText(await new OneHubFaxService().DownloadFaxAsync(fax.Id)));
            Assert.IsFalse(File.Exists(document), "a sent temporary document is deleted");
            // The report row has quoted, semicolon-separated fields, starting with the number, the
            // document path and the result, and ending with "2/2" pages.
            StringAssert.Contains("\"201\";\"" + document + "\";\"FaxSent\";\"0\";\"2/2\"", File.ReadAllText(report));
        }

        [Test]
        public async Task FaxOutOfRetriesStaysQueuedAndIsSentByHand()
        {
            var document = Path.Combine(Path.GetTempPath(), $"fax-{Guid.NewGuid()}.pdf");
            File.WriteAllText(document, "%PDF-1.4 one page");
            DeleteSavedFaxQueue();

            var faxQueueService = new FaxQueueService();
            // No user has 299 yet, so each attempt fails until the queue gives up.
            var queuedFax = new QueuedFax { FaxNumber = "299", FilePath = document };
            faxQueueService.Enqueue(queuedFax);

            await queuedFax.StateChanged.FirstAsync(state => state == OneHubOutgoingFaxState.NotTransmittedMaxRetriesExceeded).Timeout(Timeout);
            // The queue stops after 3 retries and reports NotTransmittedMaxRetriesExceeded.
            Assert.AreEqual(3, queuedFax.RetryCount);
            Assert.AreSame(queuedFax, (await WaitForAsync(faxQueueService.Connect(), queued => queued.Count == 1)).Single(), "a fax out of retries stays queued");

            // Pbx.State is changed under a lock on itself, so the change does not interleave with
            // other code that locks it.
            lock (Pbx.State)
            {
                Pbx.State.FindUser("charlie").Data.Number = "299"; // the number answers now
            }

            // Subscribed before the manual send, so the success state is not missed.
            var sent = queuedFax.StateChanged.FirstAsync(state => state == OneHubOutgoingFaxState.SentSuccessful).Timeout(Timeout).ToTask();
            await faxQueueService.SendQueuedFaxManuallyAsync(queuedFax.Id);
            await sent;
            await WaitForAsync(faxQueueService.Connect(), queued => queued.Count == 0);
        }

        [Test]
        public async Task RecordedCallIsListedAsAudioRecord()
        {
            var callId = CallBob(answer: true);
            // Monitoring starts on the answered call, and the call is ended right after; that must
            // be enough to produce an audio record.
            _uciCallRequests.monitor(callId);
            HangUp(callId);

            using var audioRecordService = new AudioRecordService();
            audioRecordService.Load(new AudioRecordFilter(TimeFilter.All, ListSort.Default), true);
            var audioRecord = (await WaitForAsync(audioRecordService.Connect(), records => records.Count == 1)).Single();

            Assert.AreEqual("202", audioRecord.PhoneNumber);
            Assert.IsTrue(File.Exists(await new OneHubAudioRecordService().DownloadAudioRecordFileAsync(audioRecord.Id)));
        }

        private string CallBob(bool answer) => Call(_uciCallRequests, "202", answer);

        private string Call(UciCallRequests from, string number, bool answer)
        {
            // The returned call id is used to find alice's leg in the PBX state.
            var callId = from.placeCallWithPhone(number, string.Empty, string.Empty);
            var callerLeg = Pbx.State.Legs.Single(leg => leg.Call.getId() == callId);
            // Waits up to Timeout for the PBX to create the callee's leg.
            SpinWait.SpinUntil(() => callerLeg.Peer != null, Timeout);
            if (answer)
            {
                // Answering the peer leg's call plays the callee picking up; unanswered calls are
                // left ringing.
                Pbx.State.AnswerCall(callerLeg.Peer.Call.getId());
            }

            return callId;
        }

        /// <summary>Bob's call requests, over a UCI session of his own (not in the resolver).</summary>
        private async Task<UciCallRequests> LogInBobAsync()
        {
            // Bob gets his own event service and connection, neither of them registered in
            // Locator, so alice's registered services are untouched.
            var bob = new UciConnectionService(new EventService(new List<EventType> { EventType.UciConnectionStateEvent }));
            await LogInAsync(bob, "bob", Timeout);
            return (UciCallRequests)bob.UciProxy.getRequests(typeof(UciCallRequests));
        }

        /// <summary>Bob's call goes to alice's mailbox, where he stays for the time given until alice's mailbox call ends; the voicemail
        /// is listed in all her voicemails.</summary>
        private async Task<OneHubVoicemailEntry> LeaveVoicemailAsync(OneHubVoicemailService oneHubVoicemailService, VoicemailService voicemailService,
            TimeSpan stay = default)
        {
            // Requires alice to have exactly one mailbox.
            var mailbox = (await WaitForAsync(oneHubVoicemailService.ConnectMailboxes(), mailboxes => mailboxes.Count > 0)).Single();
            // Alice's call to bob is left unanswered and moved into her mailbox by its id.
            _uciCallRequests.transferToVoicemailBox(CallBob(answer: false), mailbox.Id);
            // With stay left at default, Task.Delay(TimeSpan.Zero) returns without waiting.
            await Task.Delay(stay);
            // Ending alice's only remaining leg ends the recording.
            HangUp(Pbx.State.Legs.Single(leg => leg.Owner.Data.LoginId == "alice").Call.getId());
            // The list is loaded only after the call ends, so the recorded message is already
            // there.
            voicemailService.Load(new VoicemailsFilter(VoicemailFolder.All, TimeFilter.All, GroupFilter.All, ListSort.Default), true);
            return (await WaitForAsync(voicemailService.Connect(), entries => entries.Count == 1)).Single();
        }

        private static void DeleteSavedFaxQueue()
        {
            // The queue file lives under the combined settings path as faxqueue.xml.
            var savedFaxQueue = CommonUtils.GetCombinedSettingsPath("faxqueue.xml");
            if (File.Exists(savedFaxQueue))
            {
                File.Delete(savedFaxQueue);
            }
        }

        private void HangUp(string callId) => _uciCallRequests.hangupCall(callId);

        /// <summary>
        /// ToCollection turns each change set into a full snapshot. The first snapshot that meets
        /// the predicate is returned, or a TimeoutException is raised after Timeout.
        /// </summary>
        private static async Task<IReadOnlyCollection<T>> WaitForAsync<T>(IObservable<IChangeSet<T, string>> entries,
            Func<IReadOnlyCollection<T>, bool> predicate) where T : notnull =>
            await entries.ToCollection().FirstAsync(predicate).Timeout(Timeout);
    }
}
