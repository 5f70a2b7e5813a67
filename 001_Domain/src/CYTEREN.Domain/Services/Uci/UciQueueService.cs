/*
 * Keeps a per-queue-account cache of queue settings, calls, agents and statistics, and exposes
 * calls and agents as DynamicData change streams. On connect, CacheQueuesAsync loads a full
 * snapshot: settings first, then all calls, then statistics and agents for each cached setting.
 * Agents are loaded after calls so each agent can be linked to the call that lists it. Incoming
 * UCI events are handed to Enqueue and patch the same SourceList and statistics objects in place,
 * so existing subscribers see the changes. On disconnect the list contents are emptied but the
 * lists stay registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Uci.IQueue;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using java.util;
using UciQueueCall = CYTEREN.Domain.Models.Uci.IQueue.UciQueueCall;
using JavaUciQueueCall = de.cyteren.integration.uci.java.v30.types.UciQueueCall;

namespace CYTEREN.Domain.Services.Uci
{
	public class UciQueueService : UciService<UciQueueEvents, UciQueueRequests>, IUciQueueService, IEventReceiver, UciQueueEvents
	{
		/// <summary>
		/// Keyed by each setting's AccountId. Settings fill only during CacheQueuesAsync and are
		/// wiped entirely by ClearCache.
		/// </summary>
		private readonly Dictionary<int, UciQueueSetting> _uciQueueSettings;
		/// <summary>
		/// One SourceList per queue account id. The same instance is returned through Connect and
		/// later edited, so a subscriber never has to reconnect.
		/// </summary>
		private readonly Dictionary<int, ISourceList<UciQueueCall>> _uciQueueCalls;
		/// <summary>
		/// Same per-queue layout as the call lists; each agent may hold a reference to the call it
		/// is currently linked to.
		/// </summary>
		private readonly Dictionary<int, ISourceList<UciQueueAgent>> _uciQueueAgents;
		/// <summary>
		/// Statistics objects are updated in place rather than replaced, so an instance handed out
		/// by GetUciQueueStatistics stays current.
		/// </summary>
		private readonly Dictionary<int, UciQueueStatistics> _uciQueueStatistics;
		/// <summary>
		/// Guards the four dictionaries. Some list contents are changed through SourceList calls
		/// made outside this lock.
		/// </summary>
		private readonly object _lock = new object();

		public UciQueueService(IUciConnectionService uciConnectionService = null, IEventService eventService = null, string agentName = null) : base(uciConnectionService, eventService, agentName)
		{
			_uciQueueSettings = new Dictionary<int, UciQueueSetting>();
			_uciQueueCalls = new Dictionary<int, ISourceList<UciQueueCall>>();
			_uciQueueAgents = new Dictionary<int, ISourceList<UciQueueAgent>>();
			_uciQueueStatistics = new Dictionary<int, UciQueueStatistics>();

			// Called only after all dictionaries exist, because queued handlers read them.
			BeginQueueing();
		}

		/// <summary>
		/// Creates an empty list when the queue is not yet known, so callers can subscribe before
		/// caching or events supply agents; later loads edit this same list.
		/// </summary>
		public IObservable<IChangeSet<UciQueueAgent>> ConnectAgents(int queueAccountId)
		{
			lock (_lock)
			{
				if (_uciQueueAgents.TryGetValue(queueAccountId, out var uciQueueAgents))
				{
					return uciQueueAgents.Connect();
				}

				uciQueueAgents = new SourceList<UciQueueAgent>();
				_uciQueueAgents.TryAdd(queueAccountId, uciQueueAgents);

				return uciQueueAgents.Connect();
			}
		}

		public IObservable<IChangeSet<UciQueueCall>> ConnectCalls(int queueAccountId)
		{
			lock (_lock)
			{
				if (_uciQueueCalls.TryGetValue(queueAccountId, out var uciQueueCalls))
				{
					return uciQueueCalls.Connect();
				}

				uciQueueCalls = new SourceList<UciQueueCall>();
				_uciQueueCalls.TryAdd(queueAccountId, uciQueueCalls);

				return uciQueueCalls.Connect();
			}
		}
		
		/// <summary>
		/// Exceptions from the request are logged and swallowed, and a null Requests makes this a
		/// no-op, so the returned task always completes without error.
		/// </summary>
		public async Task GrabQueueCallAsync(int queueAccountId, string phoneId, string uciCallId)
		{
			await Task.Run(() =>
			{
				try
				{
					Logger.Info($"{queueAccountId}, {phoneId}, {uciCallId}");
					Requests?.grabQueueCaller(queueAccountId, phoneId, uciCallId);
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			});
		}

		/// <summary>
		/// Returns a copy taken under the lock, so callers can enumerate it while the cache
		/// changes.
		/// </summary>
		public List<UciQueueSetting> GetUciQueueSettings()
		{
			lock (_lock)
			{
				return _uciQueueSettings.Values.ToList();
			}
		}

		/// <summary>
		/// An unknown queue gets an empty statistics placeholder that is stored, so a later
		/// snapshot or statistics event updates the very object this caller holds.
		/// </summary>
		public UciQueueStatistics GetUciQueueStatistics(int queueAccountId)
		{
			lock (_lock)
			{
				if (_uciQueueStatistics.TryGetValue(queueAccountId, out var uciQueueStatistics))
				{
					return uciQueueStatistics;
				}

				uciQueueStatistics = new UciQueueStatistics(queueAccountId);
				_uciQueueStatistics.TryAdd(queueAccountId, uciQueueStatistics);

				return uciQueueStatistics;
			}
		}

		/// <summary>
		/// These change notifications are only traced; the cache is not refreshed from them.
		/// </summary>
		public void queueSettingChanged(java.lang.Integer idx)
		{
			Logger.Trace($"{idx.intValue()}");
		}

		/// <summary>
		/// Event callbacks do no work directly; they hand an async handler to Enqueue.
		/// </summary>
		public void queueAgentStateChanged(QueueAgentState queueAgentState)
		{
			Enqueue(() => OnQueueAgentStateChangedAsync(queueAgentState));
		}

		public void queueAgentChangedEvent(java.lang.Integer i)
		{
			Logger.Trace($"{i.intValue()}");
		}

		public void queueGroupChangedEvent(bool b, java.lang.Integer i)
		{
			Logger.Trace($"{b};{i.intValue()}");
		}

		public void queueCallEvent(JavaUciQueueCall uciQueueCall)
		{
			Enqueue(() => OnQueueCallEventAsync(uciQueueCall));
		}

		public void queueCallChangedIdEvent(string oldId, string newId)
		{
			Logger.Trace("oldId: " + oldId + " newId: " + newId);
		}

		public void queueStatisticsEvent(QueueStatistics queueStatistics)
		{
			Enqueue(() => OnQueueStatisticsEventAsync(queueStatistics));
		}

		public void queueSettingsChanged(List queueSettings)
		{
			Logger.Trace("");
		}

		/// <summary>
		/// The base connect logic runs first, then the full cache load is queued behind any pending
		/// event handlers.
		/// </summary>
		protected override void OnConnect()
		{
			base.OnConnect();
			Enqueue(CacheQueuesAsync);
		}

		/// <summary>
		/// Emptying rather than removing the lists keeps subscribers attached for the next connect.
		/// </summary>
		protected override void OnDisconnect()
		{
			base.OnDisconnect();
			ClearCache();
		}

		/// <summary>
		/// Does nothing without the "settings" permission or a Requests object. Order matters: the
		/// calls must be cached before SetUciQueueAgentsAsync looks them up to link agents.
		/// </summary>
		private async Task CacheQueuesAsync()
		{
			if (!IsPermissionGranted("settings"))
			{
				return;
			}

			if (Requests == null)
			{
				return;
			}

			await SetUciQueueSettingsAsync();
			await SetQueueCallsAsync();

			// Statistics and agents are fetched once per cached queue setting, so queues absent
			// from the settings get neither.
			foreach (var uciQueueSetting in _uciQueueSettings.Values)
			{
				var queueAccountId = uciQueueSetting.AccountId;
				
				await SetUciQueueStatisticsAsync(queueAccountId);
				await SetUciQueueAgentsAsync(queueAccountId);
			}
		}
		
		/// <summary>
		/// TryAdd keeps the first setting for an AccountId, so a duplicate in the response is
		/// ignored.
		/// </summary>
		private async Task SetUciQueueSettingsAsync()
		{
			await Task.Run(() =>
			{
				try
				{
					var queueSettings = Requests?.getQueueSettings();
					if (queueSettings == null)
					{
						return;
					}

					for (var i = 0; i < queueSettings.size(); i++)
					{
						var uciQueueSetting = new UciQueueSetting((QueueSetting)queueSettings.get(i));
						lock (_lock)
						{
							_uciQueueSettings.TryAdd(uciQueueSetting.AccountId, uciQueueSetting);
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			});
		}
		
		/// <summary>
		/// Builds the full call list first, then replaces each queue's list in one step per queue
		/// account.
		/// </summary>
		private async Task SetQueueCallsAsync()
		{
			await Task.Run(() =>
			{
				try
				{
					var uciQueueCalls = new List<UciQueueCall>();
					var queueCalls = Requests?.getQueueCalls();
					if (queueCalls == null)
					{
						return;
					}

					for (var i = 0; i < queueCalls.size(); i++)
					{
						var uciQueueCall = new UciQueueCall((JavaUciQueueCall)queueCalls.get(i));
						uciQueueCalls.Add(uciQueueCall);
					}

					// A queue with no calls in this snapshot has no group, so its existing list is
					// left unchanged.
					var accountIdGroups = uciQueueCalls.GroupBy(x => x.QueueAccountId);
					foreach (var accountIdGroup in accountIdGroups)
					{
						var queueAccountId = accountIdGroup.Key;
						lock (_lock)
						{
							AddOrUpdateUciQueueCalls(queueAccountId, accountIdGroup);
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			});
		}
		
		/// <summary>
		/// Must be called with _lock held; the Edit replaces the contents in a single batch, so
		/// subscribers get one change set instead of one per item.
		/// </summary>
		private void AddOrUpdateUciQueueCalls(int queueAccountId, IEnumerable<UciQueueCall> uciQueueCalls)
		{
			if (_uciQueueCalls.TryGetValue(queueAccountId, out var existingUciQueueCalls))
			{
				existingUciQueueCalls.Edit(innerList =>
				{
					innerList.Clear();
					innerList.AddRange(uciQueueCalls);
				});
				return;
			}

			var newUciQueueCalls = new SourceList<UciQueueCall>();
			newUciQueueCalls.AddRange(uciQueueCalls);
			_uciQueueCalls.TryAdd(queueAccountId, newUciQueueCalls);
		}

		/// <summary>
		/// Reads the current call list once, then builds every agent for the queue before swapping
		/// them in together.
		/// </summary>
		private async Task SetUciQueueAgentsAsync(int queueAccountId)
		{
			await Task.Run(() =>
			{
				try
				{
					var uciQueueAgents = new List<UciQueueAgent>();
					var queueAgents = Requests?.getQueueAgents(queueAccountId);
					if (queueAgents == null)
					{
						return;
					}

					ISourceList<UciQueueCall> uciQueueCalls;
					lock (_lock)
					{
						_uciQueueCalls.TryGetValue(queueAccountId, out uciQueueCalls);
					}

					for (var i = 0; i < queueAgents.size(); i++)
					{
						UciQueueCall uciQueueCall = null;
						var uciQueueAgentState = new UciQueueAgentState((QueueAgentState)queueAgents.get(i));
						var uciQueueAgentStateAccountId = uciQueueAgentState.AccountId;

						// Links the agent to the call whose agent ids contain the agent's account
						// id. If more than one call matches, SingleOrDefault throws, the error is
						// logged and the agent gets no call.
						try
						{
							uciQueueCall = uciQueueCalls?.Items.SingleOrDefault(x => x.AssociatedQueueAgentAccountIds.Any(y => y == uciQueueAgentStateAccountId));
						}
						catch (Exception ex)
						{
							Logger.Error(ex);
						}

						uciQueueAgents.Add(new UciQueueAgent(uciQueueAgentState, uciQueueCall));
					}

					lock (_lock)
					{
						AddOrUpdateUciQueueAgents(queueAccountId, uciQueueAgents);
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			});
		}
		
		/// <summary>
		/// Must be called with _lock held; mirrors AddOrUpdateUciQueueCalls, so an existing list
		/// keeps its subscribers and its contents are replaced in one batch.
		/// </summary>
		private void AddOrUpdateUciQueueAgents(int queueAccountId, IEnumerable<UciQueueAgent> uciQueueAgents)
		{
			if (_uciQueueAgents.TryGetValue(queueAccountId, out var existingUciQueueAgents))
			{
				existingUciQueueAgents.Edit(innerList =>
				{
					innerList.Clear();
					innerList.AddRange(uciQueueAgents);
				});
				return;
			}

			var newUciQueueAgents = new SourceList<UciQueueAgent>();
			newUciQueueAgents.AddRange(uciQueueAgents);
			_uciQueueAgents.TryAdd(queueAccountId, newUciQueueAgents);
		}
		
		/// <summary>
		/// Updates an existing statistics object rather than replacing it, keeping instances handed
		/// out by GetUciQueueStatistics in sync.
		/// </summary>
		private async Task SetUciQueueStatisticsAsync(int queueAccountId)
		{
			await Task.Run(() =>
			{
				try
				{
					var queueStatistics = Requests?.getQueueStatistics(queueAccountId);
					if (queueStatistics == null)
					{
						return;
					}

					lock (_lock)
					{
						if (_uciQueueStatistics.TryGetValue(queueAccountId, out var uciQueueStatistics))
						{
							uciQueueStatistics.Update(queueStatistics);
							return;
						}

						_uciQueueStatistics.TryAdd(queueAccountId, new UciQueueStatistics(queueStatistics));
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			});
		}

		/// <summary>
		/// An agent event for a queue with no agent list yet is dropped. The list exists once
		/// ConnectAgents or the cache load has created it.
		/// </summary>
		private async Task OnQueueAgentStateChangedAsync(QueueAgentState queueAgentState)
		{
			await Task.Run(() =>
			{
				var queueAccountId = queueAgentState.getQueueAccountId();
				var queueAgentAccountId = queueAgentState.getAccountId();
				/*
				 * Return if no queue account exists which fits the queue account id of the queue agent
				  */
				Logger.Trace($"Search for queue agents with queue account id {queueAccountId}");
				ISourceList<UciQueueAgent> uciQueueAgentsAssignment;
				lock (_lock)
				{
					if (!_uciQueueAgents.TryGetValue(queueAccountId, out uciQueueAgentsAssignment))
					{
						return;
					}
				}

				/*
				 * Update queue agent assignment
				 */
				UpdateUciQueueAgentsAssignment(queueAgentAccountId, uciQueueAgentsAssignment, queueAgentState);
			});
		}

		/// <summary>
		/// Updates the matching agent in place or appends a new one with no call. If several agents
		/// share the account id, SingleOrDefault throws, the error is logged, queueAgent stays null
		/// and the add branch runs.
		/// </summary>
		private void UpdateUciQueueAgentsAssignment(int queueAgentStateAccountId, ISourceList<UciQueueAgent> queueAgents, QueueAgentState queueAgentState)
		{
			Logger.Trace($"Search for queue agent with queue agent account id {queueAgentStateAccountId}");
			UciQueueAgent queueAgent = null;
			try
			{
				queueAgent = queueAgents.Items.SingleOrDefault(queueAgent => queueAgent.AccountId == queueAgentStateAccountId);
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
			
			if (queueAgent == null)
			{
				Logger.Trace("The queue agent was not found, a new queue agent will be added");
				queueAgents.Add(new UciQueueAgent(new UciQueueAgentState(queueAgentState), null));
				return;
			}
			
			Logger.Trace("The queue agent was found and will be updated");
			queueAgent.UpdateState(queueAgentState);
		}

		/// <summary>
		/// Agent ids are converted to ints up front, and the event is routed by whether the queue
		/// already has a call list.
		/// </summary>
		private async Task OnQueueCallEventAsync(JavaUciQueueCall queueCall)
		{
			await Task.Run(() =>
			{
				var queueAccountId = queueCall.getQueueAccountId().intValue();
				var queueCallId = queueCall.getCallId();
				var queueCallState = queueCall.getState();
				var associatedQueueAgentAccountIds = queueCall.getAgents().ConvertToIntList();

				Logger.Trace($"Search for uci queue calls with queue account id {queueAccountId}");
				ISourceList<UciQueueCall> uciQueueCalls;
				bool uciQueueCallsFound;
				lock (_lock)
				{
					uciQueueCallsFound = _uciQueueCalls.TryGetValue(queueAccountId, out uciQueueCalls);
				}

				// With no list for the queue, a non-exited call creates one; an exited call for an
				// unknown queue is simply ignored.
				if (!uciQueueCallsFound)
				{
					if (queueCallState != QueueCallState.exited)
					{
						AddUciQueueCallsAssignment(queueAccountId, queueCallId, associatedQueueAgentAccountIds, queueCall);
					}
					return;
				}

				/*
				* Update queue call assignment
				*/
				UpdateUciQueueCallsAssignment(queueAccountId, queueCallId, queueCallState, associatedQueueAgentAccountIds, queueCall, uciQueueCalls);
			});
		}

		/// <summary>
		/// Four cases: unknown and not exited, add; unknown and exited, ignore; known and exited,
		/// remove and dissociate; known otherwise, update and re-associate.
		/// </summary>
		private void UpdateUciQueueCallsAssignment(int queueAccountId, string queueCallId, QueueCallState queueCallState, List<int> associatedQueueAgentAccountIds, JavaUciQueueCall queueCall, ISourceList<UciQueueCall> uciQueueCalls)
		{
			Logger.Trace($"Search for uci queue call with call id {queueCallId}");
			try
			{
				var uciQueueCall = uciQueueCalls.Items.SingleOrDefault(x => x.CallId == queueCallId);
				if (uciQueueCall == null)
				{
					if (queueCallState != QueueCallState.exited)
					{
						AddUciQueueCall(queueAccountId, associatedQueueAgentAccountIds, queueCall, uciQueueCalls);
					}
					return;
				}

				if (queueCallState == QueueCallState.exited)
				{
					RemoveUciQueueCall(queueAccountId, uciQueueCall, uciQueueCalls);
				}
				else
				{
					UpdateUciQueueCall(queueAccountId, associatedQueueAgentAccountIds, uciQueueCall, queueCall);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		/// <summary>
		/// The call is added to the list before agents are linked, so the agents' call reference
		/// points to an item already in the list.
		/// </summary>
		private void AddUciQueueCall(int queueAccountId, List<int> associatedQueueAgentAccountIds, JavaUciQueueCall queueCall, ISourceList<UciQueueCall> uciQueueCalls)
		{
			var uciQueueCallNew = new UciQueueCall(queueCall);
			Logger.Trace($"The uci queue call was not found, a new uci queue call will be added and associated to queue agents with the ids {associatedQueueAgentAccountIds}");
			uciQueueCalls.Add(uciQueueCallNew);
			AssociateCall(uciQueueCallNew, queueAccountId, associatedQueueAgentAccountIds);
		}

		/// <summary>
		/// Removal clears the call from every agent still holding it, so no agent keeps a call that
		/// is gone from the list.
		/// </summary>
		private void RemoveUciQueueCall(int queueAccountId, UciQueueCall uciQueueCall, ISourceList<UciQueueCall> uciQueueCalls)
		{
			Logger.Trace("The uci queue call was found, will be removed and dissociated to queue agents");
			uciQueueCalls.Remove(uciQueueCall);
			DissociateCall(uciQueueCall, queueAccountId);
		}
		
		/// <summary>
		/// The existing object is updated in place, so agents that already reference it see the new
		/// state without being reassigned.
		/// </summary>
		private void UpdateUciQueueCall(int queueAccountId, List<int> associatedQueueAgentAccountIds, UciQueueCall uciQueueCall, JavaUciQueueCall queueCall)
		{
			Logger.Trace($"The uci queue call was found, will be updated and re-associated to queue agents with the ids {associatedQueueAgentAccountIds}");
			uciQueueCall.Update(queueCall);
			ReAssociateCall(uciQueueCall, queueAccountId, associatedQueueAgentAccountIds);
		}
		
		/// <summary>
		/// The new list is created with its first call already in it, and then registered under the
		/// lock.
		/// </summary>
		private void AddUciQueueCallsAssignment(int queueAccountId, string queueCallId, List<int> associatedQueueAgentAccountIds, JavaUciQueueCall queueCall)
		{
			Logger.Trace($"The uci queue calls were not found, a new list with a new uci queue call with the id {queueCallId} will be created and associated with the ids {associatedQueueAgentAccountIds}");
			var uciQueueCallNew = new UciQueueCall(queueCall);
			var uciQueueCalls = new SourceList<UciQueueCall>();
			uciQueueCalls.Add(uciQueueCallNew);
			lock (_lock)
			{
				_uciQueueCalls.TryAdd(queueAccountId, uciQueueCalls);
			}
			AssociateCall(uciQueueCallNew, queueAccountId, associatedQueueAgentAccountIds);
		}

		/// <summary>
		/// Account ids without a matching agent in the queue are skipped. A lookup error for one id
		/// is logged and does not stop the remaining ids.
		/// </summary>
		private void AssociateCall(UciQueueCall uciQueueCall, int queueAccountId, List<int> associatedQueueAgentAccountIds)
		{
			/*
			 * Return if no queue account exists which fits the queue account id of the queue call
			 */
			Logger.Trace($"Search for queue agents with queue account id {queueAccountId}");
			ISourceList<UciQueueAgent> uciQueueAgents;
			lock (_lock)
			{
				if (!_uciQueueAgents.TryGetValue(queueAccountId, out uciQueueAgents))
				{
					return;
				}
			}

			/*
			 * Associate queue call with all of its queue agents
			 */
			foreach (var queueAgentAccountId in associatedQueueAgentAccountIds)
			{
				try
				{
					var uciQueueAgent = uciQueueAgents.Items.SingleOrDefault(uciQueueAgent => uciQueueAgent.AccountId == queueAgentAccountId);
					if (uciQueueAgent == null)
					{
						continue;
					}

					Logger.Trace($"Associate uci queue call with the id {uciQueueCall.CallId} to the queue agent with the id {uciQueueAgent.AccountId}");
					uciQueueAgent.UpdateCall(uciQueueCall);
					
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			}
		}

		/// <summary>
		/// Clears the call from every agent in the queue currently holding it, whatever the call's
		/// own agent list says, so agents dropped from the call are covered too.
		/// </summary>
		private void DissociateCall(UciQueueCall uciQueueCall, int queueAccountId)
		{
			/*
			* Return if no queue account exists which fits the queue account id of the queue call
			*/
			Logger.Trace($"Search for queue agents with queue account id {queueAccountId}");
			ISourceList<UciQueueAgent> uciQueueAgents;
			lock (_lock)
			{
				if (!_uciQueueAgents.TryGetValue(queueAccountId, out uciQueueAgents))
				{
					return;
				}
			}

			/*
			 * Dissociate queue call from all of its queue agents
			 */
			foreach (var uciQueueAgent in uciQueueAgents.Items)
			{
				if (uciQueueAgent.UciQueueCall != uciQueueCall)
				{
					continue;
				}

				Logger.Trace($"Dissociate uci queue call with the id {uciQueueCall.CallId} from the queue agent with the id {uciQueueAgent.AccountId}");
				uciQueueAgent.UpdateCall(null);
			}
		}

		/// <summary>
		/// Dissociation runs first so agents no longer listed lose the call. Example: a call on
		/// agents 1 and 2 updated to agents 2 and 3 leaves agent 1 without a call and agents 2 and
		/// 3 holding it.
		/// </summary>
		private void ReAssociateCall(UciQueueCall uciQueueCall, int queueAccountId, List<int> associatedQueueAgentAccountIds)
		{
			DissociateCall(uciQueueCall, queueAccountId);
			AssociateCall(uciQueueCall, queueAccountId, associatedQueueAgentAccountIds);
		}
		
		/// <summary>
		/// The whole lookup and update runs under the lock, so it cannot interleave with
		/// GetUciQueueStatistics creating a placeholder for the same queue.
		/// </summary>
		private async Task OnQueueStatisticsEventAsync(QueueStatistics queueStatistics)
		{
			await Task.Run(() =>
			{
				lock (_lock)
				{
					/*
					 * Update queue statistics
					 */
					var queueAccountId = queueStatistics.getAccountId();
					Logger.Trace($"Search for queue statistics with queue account id {queueAccountId}");
					if (_uciQueueStatistics.TryGetValue(queueAccountId, out var uciQueueStatistics))
					{
						Logger.Trace("The queue statistics was found and will be updated");
						uciQueueStatistics.Update(queueStatistics);
						return;
					}

					/*
					 * Add queue statistics
					 */
					Logger.Trace("The queue statistics were not found, queue statistics will be added");
					_uciQueueStatistics.TryAdd(queueAccountId, new UciQueueStatistics(queueStatistics));
				}
			});
		}

		/// <summary>
		/// Statistics are not touched here; only settings and the contents of the call and agent
		/// lists are cleared.
		/// </summary>
		private void ClearCache()
		{
			lock (_lock)
			{
				_uciQueueSettings.Clear();
				foreach (var uciQueueCalls in _uciQueueCalls.Values)
				{
					uciQueueCalls.Clear();
				}
				foreach (var uciQueueAgents in _uciQueueAgents.Values)
				{
					uciQueueAgents.Clear();
				}
			}
		}
	}
}
