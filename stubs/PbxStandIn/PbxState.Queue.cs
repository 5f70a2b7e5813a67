// Stand-in for the PBX: the queues. A call to a queue's number waits there (the caller hears the ring-back) until an
// agent grabs it onto one of its phones; the caller's hang-up, or the end of the grabbed call, lets it leave. Each change
// is raised to the queue's agents as a queue call and as the queue's statistics, which count what the queue saw. A queue
// is a group of its agents (its id is its account id): an agent logs on and off there as at a group, and pauses while
// logged on with do-not-disturb set; everyone hears of an agent's state. A call that left the queue is in the call list
// of each agent, under the queue's group id: lost when no agent grabbed it.
using System;
using System.Collections.Generic;
using System.Linq;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

namespace PbxStandIn
{
    public class PbxQueueCall
    {
        public PbxQueueData Queue { get; init; }
        public Leg Caller { get; init; }
        public DateTime Incoming { get; } = DateTime.UtcNow;
        public DateTime? Connected { get; set; }
        public PbxUser Agent { get; set; }
    }

    public class PbxQueueCounts
    {
        public int Total { get; set; }
        public int Answered { get; set; }
        public int Missed { get; set; }
        public double WaitedSeconds { get; set; }
    }

    public partial class PbxState
    {
        /// <summary>The calls in the queues, waiting or grabbed, in the order they came.</summary>
        public List<PbxQueueCall> QueueCalls { get; } = new();

        /// <summary>What each queue saw, by its account id.</summary>
        public Dictionary<int, PbxQueueCounts> QueueCounts { get; } = new();

        /// <summary>The groups and the queues the user is a member of.</summary>
        internal IEnumerable<(string Id, string Name, string Number)> GroupsOf(PbxUser user) =>
            Data.Groups.Where(g => g.Members.Contains(user.Data.LoginId)).Select(g => (g.Id, g.Name, g.Number))
                .Concat(Data.Queues.Where(q => q.Members.Contains(user.Data.LoginId)).Select(q => (q.AccountId.ToString(), q.Name, q.Number)));

        internal static bool LoggedOn(PbxUser agent, PbxQueueData queue) => agent.LoggedOnGroups.Contains(queue.AccountId.ToString());

        /// <summary>An agent logged on at a queue pauses there while its do-not-disturb is set.</summary>
        internal bool Paused(PbxUser user) => user.DoNotDisturb && Data.Queues.Any(q => LoggedOn(user, q));

        internal QueueAgentState QueueAgentState(PbxQueueData queue, PbxUser agent)
        {
            var state = new QueueAgentState();
            state.setAccountId(agent.AccountId);
            state.setQueueAccountId(queue.AccountId);
            state.setName(agent.Data.Name);
            state.setLoggedIn(LoggedOn(agent, queue));
            state.setDoNotDisturbSetting(agent.DoNotDisturb);
            state.setTelephonyState(UserState(agent).getTelephonyState());
            return state;
        }

        /// <summary>A call to a queue's number waits in the queue; false when the number is no queue's.</summary>
        internal bool EnterQueue(Leg callerLeg)
        {
            var queue = Data.Queues.FirstOrDefault(q => q.Number != null && q.Number == InternalNumber(callerLeg.Call.getCalledNumber()));
            if (queue == null)
            {
                return false;
            }

            var queueCall = new PbxQueueCall { Queue = queue, Caller = callerLeg };
            QueueCalls.Add(queueCall);
            Counts(queue).Total++;
            callerLeg.Call.setCalledName(queue.Name);
            SetState(callerLeg, CallState.RINGBACK);
            RaiseQueueCall(queueCall, QueueCallState.waiting);
            return true;
        }

        /// <summary>The agent takes the waiting call on one of its phones: the caller is connected to a new leg of the agent.</summary>
        internal void GrabQueueCall(PbxQueueData queue, PbxUser agent, string phoneId, string callId)
        {
            var queueCall = QueueCalls.FirstOrDefault(c => c.Queue == queue && c.Caller.Call.getId() == callId && c.Agent == null)
                ?? throw NotFound("queue call", callId);
            if (!queue.Members.Contains(agent.Data.LoginId))
            {
                throw new UciError(403, $"{agent.Data.LoginId} is no agent of queue {queue.AccountId}");
            }

            if (phoneId != agent.DeskPhoneId && phoneId != agent.SoftPhoneId)
            {
                throw NotFound("phone", phoneId);
            }

            var caller = queueCall.Caller;
            var leg = NewLeg(agent, false, caller.Owner, caller.Call.getCalledNumber(), agent);
            leg.GroupId = queue.AccountId.ToString();
            caller.Call.setCalledName(agent.Data.Name);
            caller.Call.setJabberId(agent.JabberId);
            SetState(leg, CallState.INCOMING);
            Connect(caller, leg);
            queueCall.Agent = agent;
            queueCall.Connected = DateTime.UtcNow;
            var counts = Counts(queue);
            counts.Answered++;
            counts.WaitedSeconds += (queueCall.Connected.Value - queueCall.Incoming).TotalSeconds;
            RaiseQueueCall(queueCall, QueueCallState.connected);
        }

        /// <summary>An ended leg lets its call leave the queue: missed when no agent had grabbed it.</summary>
        internal void LeaveQueue(Leg leg)
        {
            var queueCall = QueueCalls.FirstOrDefault(c => c.Caller == leg || c.Agent != null && c.Caller.Peer == leg);
            if (queueCall == null)
            {
                return;
            }

            QueueCalls.Remove(queueCall);
            if (queueCall.Agent == null)
            {
                Counts(queueCall.Queue).Missed++;
            }

            RaiseQueueCall(queueCall, QueueCallState.exited);
            foreach (var agent in queueCall.Queue.Members.Select(FindUser).Where(u => u != null && u != queueCall.Agent))
            {
                // the agent that grabbed the call has it in its list through its own leg
                var call = new Call();
                call.setCallerNumber(queueCall.Caller.Call.getCallerNumber());
                call.setCallerName(queueCall.Caller.Call.getCallerName());
                call.setCalledNumber(queueCall.Queue.Number);
                call.setJabberId(queueCall.Caller.Owner.JabberId);
                call.setDuration(queueCall.Connected.HasValue ? (long)(DateTime.UtcNow - queueCall.Connected.Value).TotalMilliseconds : 0);
                AddCallListEntry(agent, call, queueCall.Incoming, queueCall.Connected.HasValue, queueCall.Queue.AccountId.ToString());
            }
        }

        internal UciQueueCall QueueCallBean(PbxQueueCall queueCall) => QueueCallBean(queueCall,
            queueCall.Agent == null ? QueueCallState.waiting : QueueCallState.connected);

        internal QueueStatistics QueueStatistics(PbxQueueData queue)
        {
            var counts = Counts(queue);
            var statistics = new QueueStatistics();
            statistics.setId(queue.AccountId);
            statistics.setAccountId(queue.AccountId);
            statistics.setFreeAgents(queue.Members.Select(FindUser).Count(u => u != null && LoggedOn(u, queue) && !Paused(u) && !LegsOf(u).Any()));
            statistics.setCallersInQueue(QueueCalls.Count(c => c.Queue == queue && c.Agent == null));
            statistics.setTotalCalls(counts.Total);
            statistics.setMissedCalls(counts.Missed);
            statistics.setUnansweredCalls(counts.Total - counts.Answered);
            statistics.setAverageWaitingTime(counts.Answered == 0 ? 0 : (int)Math.Round(counts.WaitedSeconds / counts.Answered));
            return statistics;
        }

        private PbxQueueCounts Counts(PbxQueueData queue) =>
            QueueCounts.TryGetValue(queue.AccountId, out var counts) ? counts : QueueCounts[queue.AccountId] = new PbxQueueCounts();

        private UciQueueCall QueueCallBean(PbxQueueCall queueCall, QueueCallState state)
        {
            var call = new UciQueueCall();
            call.setCallId(queueCall.Caller.Call.getId());
            call.setQueueAccountId(java.lang.Integer.valueOf(queueCall.Queue.AccountId));
            call.setCallerName(queueCall.Caller.Owner.Data.Name);
            call.setCallerNumber(queueCall.Caller.Owner.Data.Number);
            call.setIncommingTime(Millis(queueCall.Incoming));
            call.setConnectedTime(queueCall.Connected.HasValue ? Millis(queueCall.Connected.Value) : 0);
            call.setState(state);
            if (queueCall.Agent != null)
            {
                call.getAgents().add(java.lang.Integer.valueOf(queueCall.Agent.AccountId));
            }

            return call;
        }

        private void RaiseQueueCall(PbxQueueCall queueCall, QueueCallState state)
        {
            var call = QueueCallBean(queueCall, state);
            var statistics = QueueStatistics(queueCall.Queue);
            foreach (var agent in queueCall.Queue.Members.Select(FindUser).Where(u => u != null))
            {
                Raise<UciQueueEvents>(agent, nameof(UciQueueEvents.queueCallEvent), call);
                Raise<UciQueueEvents>(agent, nameof(UciQueueEvents.queueStatisticsEvent), statistics);
            }
        }
    }
}
