/*
 * Exposes the phone service to WCF clients as a telephony API. The constructor subscribes to the
 * phone service's call groups and registers with the event service; from then on, call group
 * additions, state changes and removals, and global line configuration events are turned into UCC
 * events and enqueued on the connection's event queue. Client requests to hang up or place a call
 * go straight to the phone service. Dispose ends the subscription and the registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Calls;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Model.Events;
using CYTEREN.Domain.WCF.Wcf;
using Splat;

namespace CYTEREN.Domain.Wcf;

public sealed class WcfTelephonyApi : CYTEREN.Domain.WCF.Wcf.TelephonyApi, IEventReceiver, IDisposable
{
	private readonly IEventService _eventService;

	private readonly IPhoneService _phoneService;

	private readonly ConnectionApi _connectionApi;

	private readonly IDisposable _callGroupsSubscribe;

	private readonly Logger _logger = LogManager.GetCurrentClassLogger();

	public List<EventTypeFilter> EventTypeFilters { get; } = new List<EventTypeFilter>();


	/// <summary>
	/// Only line configuration events are requested from the event service; OnEventReceived still
	/// checks the type before casting.
	/// </summary>
	public List<EventType> EventTypes { get; } = new List<EventType> { EventType.UciGlobalLineConfigurationEvent };


	public WcfTelephonyApi(ConnectionApi connectionApi, IEventService eventService = null, IPhoneService phoneService = null)
	{
		// Services not passed in are resolved from Splat's Locator; the phone service must
		// resolve, because the subscription below uses it directly.
		_eventService = eventService ?? Locator.Current.GetService<IEventService>();
		_phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
		_connectionApi = connectionApi;
		_eventService?.Register(this);
		// AutoRefreshOnObservable turns each UciCallStateChanged signal of a group into a refresh,
		// reported as a call state change; passing true to OnItemRemoved also reports groups still
		// present as removed when the subscription is disposed.
		_callGroupsSubscribe = _phoneService.Connect().AutoRefreshOnObservable((CYTEREN.Domain.Services.Call.Phone.Models.CallGroup callGroup) => callGroup.UciCallStateChanged).OnItemAdded(OnCallGroupAdded).OnItemRefreshed(OnCallGroupRefreshed)
			.OnItemRemoved(OnCallGroupRemoved, true)
			.Subscribe();
	}

	public override void HangupCall(string callParticipantId)
	{
		_logger.Info(callParticipantId ?? "");
		_phoneService?.HangupCall(callParticipantId);
	}

	public override string PlaceCallEx(string phoneNumber, WCF.Model.UccPhoneNumberSource phoneNumberSource)
	{
		// A fresh GUID is handed to the phone service and returned to the client as the identifier
		// of this request; the number source is converted by member name, so each
		// UccPhoneNumberSource name must exist in PhoneNumberSource or Enum.Parse throws.
		string result = Guid.NewGuid().ToString();
		_phoneService?.PlaceCallWithPhone(phoneNumber, string.Empty, Enum.Parse<PhoneNumberSource>(phoneNumberSource.ToString()), result);
		return result;
	}

	public Task OnEventReceived(EventBase eventBase)
	{
		if (eventBase.EventType == EventType.UciGlobalLineConfigurationEvent)
		{
			OnUciGlobalLineConfigurationChanged((UciGlobalLineConfigurationEvent)eventBase);
		}
		return Task.CompletedTask;
	}

	public void CleanUpData(bool userChanged)
	{
	}

	private void OnCallGroupAdded(CYTEREN.Domain.Services.Call.Phone.Models.CallGroup callGroup)
	{
		_connectionApi.EventQueue.Enqueue(new UccNewCallEvent(CreateCall(callGroup)));
	}

	private void OnCallGroupRefreshed(CYTEREN.Domain.Services.Call.Phone.Models.CallGroup callGroup)
	{
		_connectionApi.EventQueue.Enqueue(new UccCallStateChangedEvent(CreateCall(callGroup)));
	}

	private void OnCallGroupRemoved(CYTEREN.Domain.Services.Call.Phone.Models.CallGroup callGroup)
	{
		_connectionApi.EventQueue.Enqueue(new UccCallRemovedEvent(callGroup.PrimaryCallParticipant.CallParticipantId));
	}

	private void OnUciGlobalLineConfigurationChanged(UciGlobalLineConfigurationEvent uciGlobalLineConfigurationEvent)
	{
		// Each UCI number range is copied with FirstNumber and LastNumber becoming StartRange and
		// EndRange.
		List<UccLineConfigNumberRange> item = uciGlobalLineConfigurationEvent.UciNumberRanges.Select(delegate(UciNumberRange uciNumberRange)
		{
			return new UccLineConfigNumberRange
			{
				Prefix = uciNumberRange.Prefix,
				StartRange = uciNumberRange.FirstNumber,
				EndRange = uciNumberRange.LastNumber,
				IsFederation = uciNumberRange.IsFederation
			};
		}).ToList();
		_connectionApi.EventQueue.Enqueue(new UccLineConfigChangedEvent(uciGlobalLineConfigurationEvent.PublicAccessPrefix, uciGlobalLineConfigurationEvent.CountryCode, uciGlobalLineConfigurationEvent.AreaCode, uciGlobalLineConfigurationEvent.InternalNumberLength, item));
	}

	/// <summary>
	/// Builds the client view of a call from the group's primary participant only;
	/// PeerNumberOutlook gets the same peer number. Calling maps to Ringback and Talking to
	/// Connected, and every other state is parsed by name, so its name must exist in UccCallState.
	/// </summary>
	private UccCall CreateCall(CYTEREN.Domain.Services.Call.Phone.Models.CallGroup callGroup)
	{
		return new UccCall
		{
			IsCaller = callGroup.PrimaryCallParticipant.IsCaller,
			OwnNumber = callGroup.PrimaryCallParticipant.OwnNumber,
			OwnName = callGroup.PrimaryCallParticipant.OwnName,
			PeerNumber = callGroup.PrimaryCallParticipant.PeerNumber,
			PeerName = callGroup.PrimaryCallParticipant.PeerName,
			PeerNumberOutlook = callGroup.PrimaryCallParticipant.PeerNumber,
			ConnectedTimestamp = callGroup.PrimaryCallParticipant.ConnectedTimestamp,
			IsInternalCall = callGroup.PrimaryCallParticipant.IsInternalCall,
			UciCallId = callGroup.PrimaryCallParticipant.CallParticipantId,
			CallState = callGroup.PrimaryCallParticipant.UciCallState switch
			{
				UciCallState.CallStateCalling => UccCallState.CallStateRingback,
				UciCallState.CallStateTalking => UccCallState.CallStateConnected,
				var uciCallState => Enum.Parse<UccCallState>(uciCallState.ToString())
			}
		};
	}

	public void Dispose()
	{
		_callGroupsSubscribe?.Dispose();
		_eventService?.Unregister(this);
	}
}
