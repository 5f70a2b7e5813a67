/*
 * Implements ConnectionApi as a facade over helper APIs it creates itself: telephony, call list,
 * search, contact resolver and calendar state. Calls are forwarded to the matching helper. It
 * tracks two flags. The UCI services flag comes from the service's observable, drives
 * ConnectionState and enqueues a server-state event on each change notification. The Outlook flag
 * is set through ResolverReady and published on a subject. Telephony and call list receive this
 * instance so they can post events to its EventQueue.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Splat;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Model.Events;
using CYTEREN.Domain.WCF.Wcf;

namespace CYTEREN.Domain.Wcf
{
	public sealed class WcfConnectionApi : ConnectionApi
	{
		private readonly WcfTelephonyApi _wcfTelephonyApi;
		private readonly WcfCallListApi _wcfCallListApi;
		private readonly WcfSearchApi _wcfSearchApi;
		private readonly WcfContactResolverApi _wcfContactResolverApi;
		private readonly WcfCalendarStateApi _wcfCalendarStateApi;
		
		/// <summary>
		/// Emits only through the IsOutlookConnected setter, and the current value isn't replayed,
		/// so late subscribers wait for the next change.
		/// </summary>
		private readonly ISubject<bool> _isOutlookConnectedChanged;
		private bool _isOutlookConnected;
		/// <summary>
		/// False until the first notification arrives, so ConnectionState reports Disconnected
		/// until then.
		/// </summary>
		private bool _uciServicesConnected;
		
		public override IObservable<bool> IsOutlookConnectedChanged => _isOutlookConnectedChanged.AsObservable();
		public bool IsOutlookConnected
		{
			get => _isOutlookConnected;
			set
			{
				// Suppresses duplicate notifications: ResolverReady(true) called twice emits once.
				if (_isOutlookConnected == value)
					return;

				_isOutlookConnected = value;
				_isOutlookConnectedChanged.OnNext(IsOutlookConnected);
			}
		}
		
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public WcfConnectionApi(bool isInterestedInCalendarState, IUciServicesService uciServicesService = null)
		{
			uciServicesService = uciServicesService ?? Splat.Locator.Current.GetService<IUciServicesService>();
			
			_wcfTelephonyApi = new WcfTelephonyApi(this);
			_wcfCallListApi = new WcfCallListApi(this);
			_wcfSearchApi = new WcfSearchApi();
			_wcfContactResolverApi = new WcfContactResolverApi();
			_wcfCalendarStateApi = new WcfCalendarStateApi(isInterestedInCalendarState);
			_isOutlookConnectedChanged = new Subject<bool>();

			// If no UCI services service is available, no notifications arrive and ConnectionState
			// stays Disconnected.
			uciServicesService?.UciServicesConnectedChanged.Subscribe(OnUciServicesConnected);
		}

		public override UccServerConnectionState ConnectionState()
		{
			if (_uciServicesConnected == false)
				return UccServerConnectionState.Disconnected;

			return UccServerConnectionState.Connected;
		}

		public override async Task<string> ResolveNumberToNameAsync(string number)
		{
			// Runs the resolver callbacks off the caller's thread. Yields null when no name is
			// found.
			return await Task.Run(() =>
			{
				if (_wcfContactResolverApi.TryResolveNumberToName(number, out string displayName) == false)
					return null;

				return displayName;
			});
		}

		public override async Task<List<UccResolvedContact>> FindContactsByNameAsync(string searchTerm, CancellationToken cancellationToken)
		{
			// The token only cancels the task before it starts; the resolver callbacks don't
			// observe it. Yields null when nothing is found.
			return await Task.Run(() =>
			{
				if (_wcfContactResolverApi.TryFindContactsByName(searchTerm, out var resolvedContacts) == false)
					return null;
				
				return resolvedContacts;
			}, cancellationToken);
		}

		public override async Task RequestCallProtocolAsync(int maxCount, bool showGroupCalls, bool suppressDuplicates, string requestId, bool isManualRequest)
		{
			await _wcfCallListApi.RequestCallProtocolAsync(maxCount, showGroupCalls, suppressDuplicates, requestId, isManualRequest);
		}

		public override string PlaceCallEx(string phoneNumber, UccPhoneNumberSource phoneNumberSource)
		{
			return _wcfTelephonyApi.PlaceCallEx(phoneNumber, phoneNumberSource);
		}

		public override void HangupCall(string callParticipantId)
		{
			_wcfTelephonyApi.HangupCall(callParticipantId);
		}

		public override string GetCountryCode()
		{
			return _wcfTelephonyApi.GetCountryCode();
		}

		public override string GetAreaCode()
		{
			return _wcfTelephonyApi.GetAreaCode();
		}

		public override int GetInternalNumberLength()
		{
			return _wcfTelephonyApi.GetInternalNumberLength();
		}

		public override async Task<UccFunctionKeySearchResult> SearchFunctionKeys(string searchTerm, bool includeAvatar)
		{
			return await _wcfSearchApi.SearchFunctionKeys(searchTerm, includeAvatar);
		}

		public override void RegisterResolverCallback(string resolverName)
		{
			_wcfContactResolverApi.RegisterResolverCallback(resolverName);
		}

		public override void ResolverReady(bool isReady)
		{
			_wcfContactResolverApi.ResolverReady(isReady);
			// Readiness of the resolver doubles as the Outlook connection flag.
			IsOutlookConnected = isReady;
		}

		public override void UnRegisterResolverCallback()
		{
			_wcfContactResolverApi.UnRegisterResolverCallback();
		}

		public override bool IsResolverCallbackRegistered()
		{
			return _wcfContactResolverApi.IsResolverCallbackRegistered();
		}
		
		public override void OfficeCalendarStateChanged(UccOfficeCalendarState oldOfficeCalendarState, UccOfficeCalendarState newOfficeCalendarState, string calendarSourceName)
		{
			_wcfCalendarStateApi.OfficeCalendarStateChanged(oldOfficeCalendarState, newOfficeCalendarState, calendarSourceName);
		}

		public override bool IsClientInterestedInCalendarState()
		{
			return _wcfCalendarStateApi.IsClientInterestedInCalendarState();
		}

		public override void RegisterCalendarStateCallback(string resolverName)
		{
			_wcfCalendarStateApi.RegisterCalendarStateCallback(resolverName);
		}

		public override void UnRegisterCalendarStateCallback()
		{
			_wcfCalendarStateApi.UnRegisterCalendarStateCallback();
		}

		public override bool IsCalendarStateCallbackRegistered()
		{
			return _wcfCalendarStateApi.IsCalendarStateCallbackRegistered();
		}
		
		public override void RegisterOfficeCalenderStateChanged(Action<UccOfficeCalendarState, UccOfficeCalendarState> handler)
		{
			// Each call adds another subscription, and this class offers no matching removal.
			_wcfCalendarStateApi.CumulatedOfficeCalendarStateChanged += handler.Invoke;
		}

		private void OnUciServicesConnected(bool uciServicesConnected)
		{
			_uciServicesConnected = uciServicesConnected;

			// If EventQueue is null, the state event is dropped but the flag is still updated.
			EventQueue?.Enqueue(new UccServerConnectionStateEvent(uciServicesConnected ? UccServerConnectionState.Connected : UccServerConnectionState.Disconnected, uciServicesConnected));
		}
	}
}
