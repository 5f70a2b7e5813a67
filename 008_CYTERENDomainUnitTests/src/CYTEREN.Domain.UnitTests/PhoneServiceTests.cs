/*
 * Drives a PhoneService through its event handlers and checks the call groups it publishes. The
 * handlers are OnSipCallState, OnSipIncomingCall, OnUciCallState and
 * OnCallbackOnBusySubscriberCall. Each test builds its own service and binds Connect() into a
 * DynamicData list, so every assertion reads the live result of the events sent before it. The two
 * incoming tests send the same SIP and UCI events in opposite orders and expect the same states,
 * so the outcome must not depend on which leg arrives first. The remaining tests cover a hangup
 * for an unknown call, a call without called number, an outgoing call held open by
 * callback-on-busy state, and a placed call that is keyed by the requested participant id.
 */
using System;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using DynamicData;
using Moq;
using NUnit.Framework;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.SIP;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.UnitTests;

[TestFixture]
public class PhoneServiceTests
{
    /// <summary>
    /// Sends SIP events before UCI has reported the call. It checks that the group only appears
    /// with the first UCI state, and that the SIP leg is linked once the UCI call lists its SIP
    /// call id.
    /// </summary>
    [Test]
    public void IncomingCallSipFirstTest()
    {
        // Moq makes IsOwnJabberId return false for any string passed in.
        var uciConnectionService = new Mock<IUciConnectionService>();
        uciConnectionService.Setup(x => x.IsOwnJabberId(It.IsAny<string>())).Returns(false);
        
        // The number converter is real but gets false and nulls. Its calls made while mapping the
        // UCI numbers must work with these arguments.
        IPhoneNumberConverterService phoneNumberConverterService = new PhoneNumberConverterService(
            false, 
            null!,
            null!, null!, null!);

        // Only the connection mock and the number converter are real; every other constructor
        // argument is null.
        var sut = new PhoneService(
            null!,
            uciConnectionService.Object,
            null!,
            null!,
            null!,
            null!, 
            null!,
            null!,
            phoneNumberConverterService,
            null!,
            null!);
        
        // Bind keeps callGroups in step with the service's change sets. The assertions right after
        // each handler call therefore expect the changes to arrive before the handler returns. The
        // subscription is kept in a local so that it stays alive for the whole test.
        var changeSetBack = sut.Connect().Bind(out var callGroups).Subscribe();

        var ucicall = new Call();

        // The value named sipCallId becomes the UCI Call's id. The one named uciCallId is the SIP
        // call id carried by both SIP events, and it is later listed in the UCI call's SIP call
        // ids. Only this second value ties the two legs together.
        var sipCallId = Guid.NewGuid().ToString();
        var uciCallId = Guid.NewGuid().ToString() + "@127.0.0.1:5061";
        
        // Both SIP events use the same SIP call id, account 0 and call 1, so they describe one SIP
        // leg.
        var sic = new SipIncomingCallEvent
        {
            SipCallId = uciCallId,
            PjAccountId = 0,
            PjCallId = 1
        };

        // The SIP state starts early with status 180. The same object is changed in place and sent
        // again for each later SIP step.
        var scse = new SipCallStateEvent
        {
            SipCallId = uciCallId,
            PjAccountId = 0,
            PjCallId = 1,
            PjCallInviteInviteState = SipCall.SipCallInviteState.PjsipInvStateEarly,
            SipStatusCode = 180
        };

        // SIP state for a call UCI has not reported yet yields no group.
        sut.OnSipCallState(scse);
        Assert.AreEqual(0, callGroups.Count);

        // An incoming SIP call alone also yields no group, even though a SIP state for it arrived
        // before.
        sut.OnSipIncomingCall(sic);
        Assert.AreEqual(0, callGroups.Count);

        ucicall.setId(sipCallId);
        ucicall.setState(CallState.INCOMING);
        ucicall.setCaller(java.lang.Boolean.FALSE);
        ucicall.setCalledNumber("10");
        ucicall.setCalledName("Dilbert");
        ucicall.setCallerNumber("32168");
        ucicall.setCallerName("Rosi");
        ucicall.setForwardType(ForwardType.NONE);
        // The first UCI state creates the group. The second argument is empty here, unlike in the
        // last test, which passes a requested participant id.
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(UciCallState.CallStateIncoming, callGroups[0].UciCallState);

        // Participants are a separate observable per group, bound the same way as the groups.
        var changeSetFront = callGroups[0].ConnectParticipants().Bind(out var callParticipants).Subscribe();
        
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateIncoming, callParticipants[0].UciCallState);
        Assert.AreEqual("10", callParticipants[0].OwnNumber);
        Assert.AreEqual("Dilbert", callParticipants[0].OwnName);
        Assert.AreEqual("32168", callParticipants[0].PeerNumber);
        Assert.AreEqual("Rosi", callParticipants[0].PeerName);
        Assert.AreEqual(UciForwardType.None, callParticipants[0].UciForwardType);
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].ForwarderNumber));
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].ForwarderName));
        // Answering is not yet possible, and there is no LocalSipCallId yet, because this UCI call
        // lists no SIP call ids.
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible);
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));
        
        // Listing the SIP call id in the UCI call links it to the SIP leg received earlier. With
        // state RINGING, the participant then becomes answerable and gets a LocalSipCallId.
        ucicall.setSipCallIds(UciUtils.ConvertToJavaLinkedList(new()
        {
            uciCallId
        }));
        ucicall.setState(CallState.RINGING);
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateRinging, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateRinging, callParticipants[0].UciCallState);
        Assert.IsTrue(callParticipants[0].IsAnswerCallPossible);
        Assert.IsFalse(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));

        // SIP moving to connecting with status 200 leaves the UCI-derived state at Ringing. It
        // does turn IsAnswerCallPossible off, while the LocalSipCallId stays set.
        scse.SipStatusCode = 200;
        scse.PjCallInviteInviteState = SipCall.SipCallInviteState.PjsipInvStateConnecting;
        sut.OnSipCallState(scse);
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateRinging, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateRinging, callParticipants[0].UciCallState);
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible);
        Assert.IsFalse(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));

        // Confirmed on the SIP side changes nothing visible: the state stays Ringing and answering
        // stays off.
        scse.PjCallInviteInviteState = SipCall.SipCallInviteState.PjsipInvStateConfirmed;
        sut.OnSipCallState(scse);
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateRinging, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateRinging, callParticipants[0].UciCallState);
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible);
        Assert.IsFalse(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));
        
        // Only a UCI state moves the group and participant to Connected.
        ucicall.setState(CallState.CONNECTED);
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateConnected, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateConnected, callParticipants[0].UciCallState);
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateConnected, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateConnected, callParticipants[0].UciCallState);
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible);
        Assert.IsFalse(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));

        // A SIP disconnect clears LocalSipCallId but keeps the UCI state Connected and the group
        // in place.
        scse.PjCallInviteInviteState = SipCall.SipCallInviteState.PjsipInvStateDisconnected;
        sut.OnSipCallState(scse);
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateConnected, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateConnected, callParticipants[0].UciCallState);
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible);
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));

        // A UCI hangup removes the group, and with it the participant list that was bound from it.
        ucicall.setState(CallState.HANGUP);
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(0, callGroups.Count);
        Assert.AreEqual(0, callParticipants.Count);
    }

    /// <summary>
    /// Same events as the test above, but UCI reports the call first. The SIP events arrive before
    /// the UCI call lists their SIP call id.
    /// </summary>
    [Test]
    public void IncomingCallUciFirstTest()
    {
        var uciConnectionService = new Mock<IUciConnectionService>();
        uciConnectionService.Setup(x => x.IsOwnJabberId(It.IsAny<string>())).Returns(false);
        
        IPhoneNumberConverterService phoneNumberConverterService = new PhoneNumberConverterService(
            false, 
            null!,
            null!, null!, null!);

        var sut = new PhoneService(
            null!,
            uciConnectionService.Object,
            null!,
            null!,
            null!,
            null!, 
            null!,
            null!,
            phoneNumberConverterService,
            null!,
            null!);
        
        var changeSetBack = sut.Connect().Bind(out var callGroups).Subscribe();

        var ucicall = new Call();

        var sipCallId = Guid.NewGuid().ToString();
        var uciCallId = Guid.NewGuid().ToString() + "@127.0.0.1:5061";
        
        var sic = new SipIncomingCallEvent
        {
            SipCallId = uciCallId,
            PjAccountId = 0,
            PjCallId = 1
        };

        var scse = new SipCallStateEvent
        {
            SipCallId = uciCallId,
            PjAccountId = 0,
            PjCallId = 1,
            PjCallInviteInviteState = SipCall.SipCallInviteState.PjsipInvStateEarly,
            SipStatusCode = 180
        };
        
        ucicall.setId(sipCallId);
        ucicall.setState(CallState.INCOMING);
        ucicall.setCaller(java.lang.Boolean.FALSE);
        ucicall.setCalledNumber("10");
        ucicall.setCalledName("Dilbert");
        ucicall.setCallerNumber("32168");
        ucicall.setCallerName("Rosi");
        ucicall.setForwardType(ForwardType.NONE);
        // The group exists from the first UCI state, before any SIP event.
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(UciCallState.CallStateIncoming, callGroups[0].UciCallState);

        var changeSetFront = callGroups[0].ConnectParticipants().Bind(out var callParticipants).Subscribe();
        
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateIncoming, callParticipants[0].UciCallState);
        Assert.AreEqual("10", callParticipants[0].OwnNumber);
        Assert.AreEqual("Dilbert", callParticipants[0].OwnName);
        Assert.AreEqual("32168", callParticipants[0].PeerNumber);
        Assert.AreEqual("Rosi", callParticipants[0].PeerName);
        Assert.AreEqual(UciForwardType.None, callParticipants[0].UciForwardType);
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].ForwarderNumber));
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].ForwarderName));
        
        // A SIP state whose SIP call id the UCI call does not list yet changes neither state nor
        // answerability.
        sut.OnSipCallState(scse);
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(UciCallState.CallStateIncoming, callGroups[0].UciCallState);
        Assert.AreEqual(1, callParticipants.Count);
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible); 
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));
        
        // The incoming SIP call is also not linked yet, so LocalSipCallId stays empty.
        sut.OnSipIncomingCall(sic);
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(UciCallState.CallStateIncoming, callGroups[0].UciCallState);
        Assert.AreEqual(1, callParticipants.Count);
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible);
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));
        
        // Once the UCI call lists the SIP call id, the SIP events received earlier count. At
        // RINGING, answering becomes possible and LocalSipCallId is set, the same as in the
        // SIP-first order.
        ucicall.setSipCallIds(UciUtils.ConvertToJavaLinkedList(new()
        {
            uciCallId
        }));
        ucicall.setState(CallState.RINGING);
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateRinging, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateRinging, callParticipants[0].UciCallState);
        Assert.IsTrue(callParticipants[0].IsAnswerCallPossible);
        Assert.IsFalse(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));

        scse.SipStatusCode = 200;
        scse.PjCallInviteInviteState = SipCall.SipCallInviteState.PjsipInvStateConnecting;
        sut.OnSipCallState(scse);
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateRinging, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateRinging, callParticipants[0].UciCallState);
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible);
        Assert.IsFalse(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));

        scse.PjCallInviteInviteState = SipCall.SipCallInviteState.PjsipInvStateConfirmed;
        sut.OnSipCallState(scse);
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateRinging, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateRinging, callParticipants[0].UciCallState);
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible);
        Assert.IsFalse(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));
        
        ucicall.setState(CallState.CONNECTED);
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateConnected, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateConnected, callParticipants[0].UciCallState);
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateConnected, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateConnected, callParticipants[0].UciCallState);
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible);
        Assert.IsFalse(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));

        scse.PjCallInviteInviteState = SipCall.SipCallInviteState.PjsipInvStateDisconnected;
        sut.OnSipCallState(scse);
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateConnected, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateConnected, callParticipants[0].UciCallState);
        Assert.IsFalse(callParticipants[0].IsAnswerCallPossible);
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].LocalSipCallId));

        ucicall.setState(CallState.HANGUP);
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(0, callGroups.Count);
        Assert.AreEqual(0, callParticipants.Count);
    }

    /// <summary>
    /// A hangup for a call id the service never saw must not create a group.
    /// </summary>
    [Test]
    public void IncomingHangupUciCallTest()
    {
        var uciConnectionService = new Mock<IUciConnectionService>();
        uciConnectionService.Setup(x => x.IsOwnJabberId(It.IsAny<string>())).Returns(false);
        
        // The number converter is null here as well, unlike in the other tests.
        var sut = new PhoneService(
            null!,
            uciConnectionService.Object,
            null!,
            null!,
            null!,
            null!, 
            null!,
            null!,
            null!,
            null!,
            null!);
        
        var changeSetBack = sut.Connect().Bind(out var callGroups).Subscribe();

        var ucicall = new Call();
        ucicall.setId(Guid.NewGuid().ToString());
        ucicall.setState(CallState.HANGUP);
        
        // The call carries only an id and the HANGUP state.
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(0, callGroups.Count);
    }
    
    /// <summary>
    /// A UCI call with only a caller number and no called number still produces a group.
    /// </summary>
    [Test]
    public void IncomingUciCallWithoutCalledNumberTest()
    {
        var uciConnectionService = new Mock<IUciConnectionService>();
        uciConnectionService.Setup(x => x.IsOwnJabberId(It.IsAny<string>())).Returns(false);

        IPhoneNumberConverterService phoneNumberConverterService = new PhoneNumberConverterService(
            false,
            null!,
            null!, null!, null!);

        var sut = new PhoneService(
            null!,
            uciConnectionService.Object,
            null!,
            null!,
            null!,
            null!,
            null!,
            null!,
            phoneNumberConverterService,
            null!,
            null!);

        var changeSetBack = sut.Connect().Bind(out var callGroups).Subscribe();

        // No caller flag, names or forward type are set, only id, state and caller number.
        var ucicall = new Call();
        ucicall.setId(Guid.NewGuid().ToString());
        ucicall.setState(CallState.RINGING);
        ucicall.setCallerNumber("4711");
        sut.OnUciCallState(ucicall, "");

        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(UciCallState.CallStateRinging, callGroups[0].UciCallState);
    }

    /// <summary>
    /// Follows an outgoing call from OUTGOING through RINGBACK to HANGUP. A callback-on-busy state
    /// for the same call id keeps the group after the hangup until that state turns INACTIVE.
    /// </summary>
    [Test]
    public void OutgoingUciCallTest()
    {
        var uciConnectionService = new Mock<IUciConnectionService>();
        uciConnectionService.Setup(x => x.IsOwnJabberId(It.IsAny<string>())).Returns(false);
        
        IPhoneNumberConverterService phoneNumberConverterService = new PhoneNumberConverterService(
            false, 
            null!,
            null!, null!, null!);

        var sut = new PhoneService(
            null!,
            uciConnectionService.Object,
            null!,
            null!,
            null!,
            null!, 
            null!,
            null!,
            phoneNumberConverterService,
            null!,
            null!);
        
        var changeSetBack = sut.Connect().Bind(out var callGroups).Subscribe();
        
        var ucicall = new Call();

        ucicall.setId(Guid.NewGuid().ToString());
        ucicall.setState(CallState.OUTGOING);
        // The caller flag is TRUE here. With it, the participant's own fields take the caller's
        // number and name, and the peer fields take the called party's, the reverse of the
        // incoming tests.
        ucicall.setCaller(java.lang.Boolean.TRUE);
        ucicall.setCalledNumber("4711");
        ucicall.setCalledName("Cologne Water");
        ucicall.setCallerNumber("10");
        ucicall.setCallerName("Dilbert");
        ucicall.setForwardType(ForwardType.NONE);
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(UciCallState.CallStateOutgoing, callGroups[0].UciCallState);

        var changeSetFront = callGroups[0].ConnectParticipants().Bind(out var callParticipants).Subscribe();
        
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateOutgoing, callParticipants[0].UciCallState);
        Assert.AreEqual("10", callParticipants[0].OwnNumber);
        Assert.AreEqual("Dilbert", callParticipants[0].OwnName);
        Assert.AreEqual("4711", callParticipants[0].PeerNumber);
        Assert.AreEqual("Cologne Water", callParticipants[0].PeerName);
        Assert.AreEqual(UciForwardType.None, callParticipants[0].UciForwardType);
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].ForwarderNumber));
        Assert.IsTrue(string.IsNullOrEmpty(callParticipants[0].ForwarderName));
        
        ucicall.setState(CallState.RINGBACK);
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateRingback, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateRingback, callParticipants[0].UciCallState);
        
        // The CcbsCall is matched to the UCI call through the same id.
        var ccbsCall = new CcbsCall();
        ccbsCall.setId(ucicall.getId());
        ccbsCall.setCcbsCallState(CcbsCallState.AVAILABLE);

        // AVAILABLE is delivered while the call is still in RINGBACK, before the hangup.
        sut.OnCallbackOnBusySubscriberCall(ccbsCall);
        
        // Because callback on busy is available, this hangup keeps the group with state Hangup
        // instead of removing it.
        ucicall.setState(CallState.HANGUP);
        sut.OnUciCallState(ucicall, "");
        
        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual(1, callParticipants.Count);
        
        Assert.AreEqual(UciCallState.CallStateHangup, callGroups[0].UciCallState);
        Assert.AreEqual(UciCallState.CallStateHangup, callParticipants[0].UciCallState);
        Assert.IsTrue(callParticipants[0].IsCallbackOnBusyPossible);
        
        // The same CcbsCall object is changed to INACTIVE and sent again.
        ccbsCall.setCcbsCallState(CcbsCallState.INACTIVE);
        
        sut.OnCallbackOnBusySubscriberCall(ccbsCall);
        
        // With callback on busy no longer available, the group held after the hangup is now
        // removed, along with its participants.
        Assert.AreEqual(0, callGroups.Count);
        Assert.AreEqual(0, callParticipants.Count);
    }

    /// <summary>
    /// A placed call's group takes the participant id passed to OnUciCallState, here "requested".
    /// Its state is NotKnownYet while the UCI call only has OUTGOING, the caller flag and a called
    /// number.
    /// </summary>
    [Test]
    public void PlacedCallIsKnownUnderTheRequestedParticipantIdBeforeThePbxNamesItsParties()
    {
        // The mock has no setups, so Moq's default of false is returned for IsOwnJabberId.
        var uciConnectionService = new Mock<IUciConnectionService>();
        var sut = new PhoneService(null!, uciConnectionService.Object, null!, null!, null!, null!, null!, null!,
            new PhoneNumberConverterService(false, null!, null!, null!, null!), null!, null!);
        // Here the subscription is disposed when the test ends, through the using declaration.
        using var changeSet = sut.Connect().Bind(out var callGroups).Subscribe();

        // the first state of a placed call as the service reports it once the PBX took the call: the parties are not named yet
        var call = new Call();
        call.setId("call1");
        call.setState(CallState.OUTGOING);
        call.setCaller(java.lang.Boolean.TRUE);
        call.setCalledNumber("202");
        // The second argument becomes the primary participant's CallParticipantId.
        sut.OnUciCallState(call, "requested");

        Assert.AreEqual(1, callGroups.Count);
        Assert.AreEqual("requested", callGroups[0].PrimaryCallParticipant.CallParticipantId);
        // Although UCI reports OUTGOING, the participant state is NotKnownYet while the parties
        // are not named.
        Assert.AreEqual(OneHubCallState.NotKnownYet, callGroups[0].PrimaryCallParticipant.CallState);
    }
}
