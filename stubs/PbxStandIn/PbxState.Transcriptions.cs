// Stand-in for the PBX: call data and transcriptions of calls. The stand-in has no audio: a transcription session only
// keeps its state (processing, paused) for its call; once the call has ended its result is computed from the call (who
// talked with whom and how long), with one summary task: calling the other side back.
using System;
using System.Collections.Generic;
using System.Linq;
using de.cyteren.integration.uci.java.v30.values;

namespace PbxStandIn
{
    public class Transcription
    {
        public string SessionId { get; init; }
        public Leg Leg { get; init; }
        public string State { get; set; } = "Processing";
        public Dictionary<string, bool> CompletedTasks { get; } = new();
    }

    public partial class PbxState
    {
        /// <summary>The call data of the calls by call id: values the users set on their calls.</summary>
        internal Dictionary<string, Dictionary<string, string>> CallData { get; } = new();

        internal Dictionary<string, Transcription> Transcriptions { get; } = new();

        /// <summary>The user's own call, running or ended.</summary>
        internal Leg OwnLeg(PbxUser user, string callId)
        {
            var leg = Legs.FirstOrDefault(l => l.Call.getId() == callId) ?? (Ended.TryGetValue(callId, out var ended) ? ended : null);
            return leg?.Owner == user ? leg : throw NotFound("call", callId);
        }

        internal void SetCallData(PbxUser user, string callId, string key, string value)
        {
            var leg = OwnLeg(user, callId);
            if (!CallData.TryGetValue(leg.Call.getId(), out var data))
            {
                CallData[leg.Call.getId()] = data = new Dictionary<string, string>();
            }

            data[key] = value;
        }

        /// <summary>The call data of the user's call: what its own side and the other side of the call set on it.</summary>
        internal Dictionary<string, string> CallDataOf(PbxUser user, string callId)
        {
            var leg = OwnLeg(user, callId);
            return new[] { leg.Peer, leg }.Where(l => l != null && CallData.ContainsKey(l.Call.getId()))
                .SelectMany(l => CallData[l.Call.getId()]).GroupBy(pair => pair.Key).ToDictionary(g => g.Key, g => g.Last().Value);
        }

        /// <summary>Starts transcribing a call of the user that is connected; a second start of the same call resumes its session.</summary>
        internal Transcription StartTranscription(PbxUser user, string callId)
        {
            var leg = OwnLeg(user, callId);
            if (!Legs.Contains(leg) || leg.Call.getState() != CallState.CONNECTED)
            {
                throw new UciError(409, $"Call {callId} is not connected");
            }

            var transcription = Transcriptions.Values.FirstOrDefault(t => t.Leg == leg);
            if (transcription == null)
            {
                transcription = new Transcription { SessionId = NextId("transcription"), Leg = leg };
                Transcriptions[transcription.SessionId] = transcription;
            }

            transcription.State = "Processing";
            return transcription;
        }

        internal Transcription OwnTranscription(PbxUser user, string sessionId) =>
            Transcriptions.TryGetValue(sessionId, out var transcription) && transcription.Leg.Owner == user
                ? transcription
                : throw NotFound("transcription", sessionId);

        /// <summary>Pauses or resumes a session while its call runs.</summary>
        internal Transcription SetTranscriptionState(PbxUser user, string sessionId, string state)
        {
            var transcription = OwnTranscription(user, sessionId);
            if (state is not ("Processing" or "Paused"))
            {
                throw new UciError(400, $"No such transcription state: {state}");
            }

            if (IsReady(transcription))
            {
                throw new UciError(409, $"The call of transcription {sessionId} has ended");
            }

            transcription.State = state;
            return transcription;
        }

        internal bool IsReady(Transcription transcription) => !Legs.Contains(transcription.Leg);

        /// <summary>The peer of the transcribed call: name and number as the owner's leg names them.</summary>
        internal static (string Name, string Number) Peer(Transcription transcription)
        {
            var call = transcription.Leg.Call;
            return call.isCaller().booleanValue() ? (call.getCalledName(), call.getCalledNumber()) : (call.getCallerName(), call.getCallerNumber());
        }

        /// <summary>The title of a transcription whose call has ended: the peer and the length of the call.</summary>
        internal static string Title(Transcription transcription)
        {
            var (name, number) = Peer(transcription);
            var duration = TimeSpan.FromMilliseconds(transcription.Leg.Call.getDuration());
            return $"Call with {name} ({number}), {duration:mm\\:ss}";
        }

        /// <summary>The summary tasks of a transcription whose call has ended (none before).</summary>
        internal IEnumerable<(string Id, string Description, bool IsCompleted)> SummaryTasks(PbxUser user, string sessionId)
        {
            var transcription = OwnTranscription(user, sessionId);
            if (!IsReady(transcription))
            {
                yield break;
            }

            var (name, number) = Peer(transcription);
            const string callBackId = "callback";
            yield return (callBackId, $"Call {name} back at {number}", transcription.CompletedTasks.GetValueOrDefault(callBackId));
        }

        internal void SetSummaryTaskCompleted(PbxUser user, string sessionId, string taskId, bool isCompleted)
        {
            _ = SummaryTasks(user, sessionId).FirstOrDefault(t => t.Id == taskId).Id ?? throw NotFound("summary task", taskId);
            OwnTranscription(user, sessionId).CompletedTasks[taskId] = isCompleted;
        }
    }
}
