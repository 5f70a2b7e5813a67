using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

using CoreWCF;

using DynamicData;

using Moq;

using NUnit.Framework;

using de.cyteren.integration.uci.java.v30.messages.requests;

using Splat;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Services.Journal.Models;
using CYTEREN.Domain.Services.Group.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Proxies;
using CYTEREN.Domain.Wcf;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Model.Events;
using CYTEREN.Domain.WCF.Services;
using CYTEREN.Domain.WCF.Wcf.Interfaces;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Calls placed and ended over UCI show up in the program's call list. The calls go through the UCI call requests directly.
    /// </summary>
    [TestFixture]
    public class CallListTests : PbxStandInTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private UciCallRequests _uciCallRequests;

        [SetUp]
        public async Task SetUp()
        {
            // The base class returns the event service and UCI connection of the logged-in user,
            // and both services built below share them.
            var (eventService, uciConnectionService) = await LogInAliceAsync(Timeout);

            // The proxy returns the request object for the type it is given. The cast assumes that
            // this object is a UciCallRequests.
            _uciCallRequests = (UciCallRequests)uciConnectionService.UciProxy.getRequests(typeof(UciCallRequests));
            var uciCallListService = new UciCallListService(uciConnectionService, eventService);
            // Code that later resolves IUciCallListService from Splat's mutable locator gets this
            // instance, which is connected to the logged-in user.
            Locator.CurrentMutable.RegisterConstant<IUciCallListService>(uciCallListService);
            // Waits for the first true value of IsConnected, so the tests only place calls once
            // the list service is connected. Timeout throws a TimeoutException after 10 seconds.
            await uciCallListService.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
        }

        [Test]
        public async Task EndedCallShowsInCallList()
        {
            CallBob(answer: true);

            using var callListService = new CallListService();
            callListService.Load(null, true);
            // Waits for the first non-empty snapshot. Single then fails the test unless the one
            // answered call is the only entry.
            var entry = (await WaitForEntriesAsync(callListService, list => list.Count > 0)).Single();

            Assert.AreEqual("202", entry.PhoneNumber);
            Assert.AreEqual(UciCallDirection.CdrOutbound, entry.CallDirection);
            Assert.AreEqual(UciCallResult.CdrNormal, entry.CallResult);
        }

        [Test]
        public async Task MissedFolderShowsOnlyMissedCalls()
        {
            CallBob(answer: true);
            CallBob(answer: false);

            using var callListService = new CallListService();
            // Two calls are placed, one answered and one hung up while ringing. The Missed folder
            // is therefore expected to hold exactly one entry.
            callListService.Load(new CallListFilter(CallFolder.Missed, TimeFilter.LastSeven, GroupFilter.All, false), true);
            var entry = (await WaitForEntriesAsync(callListService, list => list.Count == 1)).Single();

            Assert.AreEqual(UciCallResult.CdrMissed, entry.CallResult);
        }

        [Test]
        public async Task OutlookAddInCallListRequestIsAnsweredFromTheCallList()
        {
            CallBob(answer: true);
            // A phone service whose Connect never emits is registered, so whatever resolves
            // IPhoneService from the locator sees no call groups.
            Locator.CurrentMutable.RegisterConstant(Mock.Of<IPhoneService>(phone => phone.Connect() == Observable.Never<IChangeSet<CallGroup, string>>()));
            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the thread
            // that raises the mocked callback.
            var answer = new TaskCompletionSource<UccEventBase>(TaskCreationOptions.RunContinuationsAsynchronously);
            var addIn = new Mock<IEventCallback>();
            // Only a redial-list event completes the task. TrySetResult ignores later events
            // instead of throwing on a task that is already completed.
            addIn.Setup(callback => callback.OnUccEvent(It.Is<UccEventBase>(uccEvent => uccEvent is UccRedialListChangedEvent)))
                .Callback<UccEventBase>(uccEvent => answer.TrySetResult(uccEvent));
            var connectionApi = new WcfConnectionApi(false);
            var wcfService = new WcfService();
            wcfService.StartWcfService(connectionApi);

            // The mocked add-in goes into the current operation context, so the callback
            // registration below runs with the add-in as its caller.
            OperationContext.Current = new OperationContext(addIn.Object);
            ((IConnectionApi)connectionApi).RegisterCallback((int)UccEventTypeFilter.UccListEvents);
            await ((ICallListApi)connectionApi).RequestCallProtocolAsync(5, true, false, "request-1", false);
            // WaitAsync throws a TimeoutException if no redial-list event arrives within 10
            // seconds.
            var redialList = (UccRedialListChangedEvent)await answer.Task.WaitAsync(Timeout);
            wcfService.StopWcfService();

            var entry = redialList.CallListEntries.Single();
            Assert.AreEqual("202", entry.PhoneNumber);
            Assert.AreEqual(UccCdrCallResult.CdrAnswered, entry.CallResult);
        }

        private void CallBob(bool answer)
        {
            var callId = _uciCallRequests.placeCallWithPhone("202", string.Empty, string.Empty);
            if (answer)
            {
                var callerLeg = Pbx.State.Legs.Single(leg => leg.Call.getId() == callId);
                SpinWait.SpinUntil(() => callerLeg.Peer != null, Timeout); // bob rings once the PBX set the call up
                Pbx.State.AnswerCall(callerLeg.Peer.Call.getId());
            }

            // Every call is hung up, whether answered or not. An unanswered call is ended while it
            // still rings, which is the case the Missed folder test relies on.
            _uciCallRequests.hangupCall(callId);
        }

        private static async Task<IReadOnlyCollection<UciCallListEntry>> WaitForEntriesAsync(CallListService callListService,
            Func<IReadOnlyCollection<UciCallListEntry>, bool> predicate)
        {
            // ToCollection emits a full snapshot after each change set. FirstAsync takes the first
            // snapshot that passes the predicate, and Timeout turns a wait longer than 10 seconds
            // into a TimeoutException.
            return await callListService.Connect().ToCollection().FirstAsync(predicate).Timeout(Timeout);
        }
    }
}
