// Stand-in for the PBX: the REST paths of call data and transcriptions (PbxState.Transcriptions.cs keeps them).
using System.Linq;

namespace PbxStandIn
{
    internal sealed partial class RestEndpoint
    {
        private void MapTranscriptionPaths()
        {
            Map("PUT", "calls/{callId}/data/{key}", r => Done(() => _state.SetCallData(r.User, r["callId"], r["key"], (string)r.Json["value"])));
            Map("GET", "calls/{callId}/data", r => _state.CallDataOf(r.User, r["callId"]));
            Map("POST", "calls/{callId}/transcriptions", r => TranscriptionJson(_state.StartTranscription(r.User, r["callId"])));
            Map("GET", "transcriptions/{sessionId}", r => TranscriptionJson(_state.OwnTranscription(r.User, r["sessionId"])));
            Map("PUT", "transcriptions/{sessionId}/state", r =>
                TranscriptionJson(_state.SetTranscriptionState(r.User, r["sessionId"], (string)r.Json["state"])));
            Map("GET", "transcriptions/{sessionId}/tasks", r => _state.SummaryTasks(r.User, r["sessionId"])
                .Select(t => new { id = t.Id, description = t.Description, isCompleted = t.IsCompleted }).ToList());
            Map("PUT", "transcriptions/{sessionId}/tasks/{taskId}", r => Done(() =>
                _state.SetSummaryTaskCompleted(r.User, r["sessionId"], r["taskId"], (bool)r.Json["isCompleted"])));
        }

        private object TranscriptionJson(Transcription transcription) => new
        {
            sessionId = transcription.SessionId, callId = transcription.Leg.Call.getId(), state = transcription.State,
            isReady = _state.IsReady(transcription), title = _state.IsReady(transcription) ? PbxState.Title(transcription) : null
        };
    }
}
