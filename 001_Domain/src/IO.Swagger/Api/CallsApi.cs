/*
 * Wraps the REST endpoints for call data and transcriptions. Each method builds a RestRequest,
 * fills its path placeholders with AddUrlSegment, and, for writes, adds a JSON body holding one
 * anonymous member. It then sends the request through Configuration.ApiClient.CallApiAsync with an
 * operation name and the current ExceptionFactory. Methods that read unwrap Data from the
 * response, while the data and task setters return the call's task as it is.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// The call data and transcriptions of the own calls
    /// </summary>
    public partial class CallsApi : IApiAccessor
    {
        /// <summary>
        /// The constructor reads DefaultExceptionFactory from the configuration, so a null
        /// configuration throws here.
        /// </summary>
        public CallsApi(Configuration configuration)
        {
            Configuration = configuration;
            ExceptionFactory = Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// The ApiClient is read from this property on every call, so replacing it affects later
        /// calls only.
        /// </summary>
        public Configuration Configuration { get; set; }

        /// <summary>
        /// Each request takes this factory at call time, so a replacement applies to all calls made
        /// after it is set.
        /// </summary>
        public ExceptionFactory ExceptionFactory { get; set; }

        /// <summary>Sets a value of the call data of a call</summary>
        public Task SetCallDataAsync(string callId, string key, string value)
        {
            // AddUrlSegment fills the {callId} and {key} placeholders in the path.
            var request = new RestRequest("/calls/{callId}/data/{key}", Method.Put)
                .AddUrlSegment("callId", callId)
                .AddUrlSegment("key", key);
            // The body is an anonymous object with a single member, value. The response type is
            // object, and nothing is read from it.
            return Configuration.ApiClient.CallApiAsync<object>(ApiClient.AddJson(request, new { value }), "SetCallData", ExceptionFactory);
        }

        /// <summary>Returns the call data of a call: the values that its parties set</summary>
        public async Task<Dictionary<string, string>> GetCallDataAsync(string callId) =>
            (await Configuration.ApiClient.CallApiAsync<Dictionary<string, string>>(
                new RestRequest("/calls/{callId}/data", Method.Get).AddUrlSegment("callId", callId), "GetCallData", ExceptionFactory)).Data;

        /// <summary>Starts (or resumes) transcribing a call</summary>
        public async Task<Transcription> StartTranscriptionAsync(string callId) =>
            (await Configuration.ApiClient.CallApiAsync<Transcription>(
                new RestRequest("/calls/{callId}/transcriptions", Method.Post).AddUrlSegment("callId", callId), "StartTranscription", ExceptionFactory)).Data;

        /// <summary>Returns a transcription</summary>
        public async Task<Transcription> GetTranscriptionAsync(string sessionId) =>
            (await Configuration.ApiClient.CallApiAsync<Transcription>(
                new RestRequest("/transcriptions/{sessionId}", Method.Get).AddUrlSegment("sessionId", sessionId), "GetTranscription", ExceptionFactory)).Data;

        /// <summary>Pauses (Paused) or resumes (Processing) a transcription</summary>
        public async Task<Transcription> SetTranscriptionStateAsync(string sessionId, string state)
        {
            // Only the session id goes in the path; the state goes in the body.
            var request = new RestRequest("/transcriptions/{sessionId}/state", Method.Put).AddUrlSegment("sessionId", sessionId);
            // The state travels as the body's single member, state, and the updated transcription
            // comes back as Data.
            return (await Configuration.ApiClient.CallApiAsync<Transcription>(ApiClient.AddJson(request, new { state }), "SetTranscriptionState", ExceptionFactory)).Data;
        }

        /// <summary>Returns the summary tasks of a transcription</summary>
        public async Task<List<TranscriptionTask>> GetTranscriptionTasksAsync(string sessionId) =>
            (await Configuration.ApiClient.CallApiAsync<List<TranscriptionTask>>(
                new RestRequest("/transcriptions/{sessionId}/tasks", Method.Get).AddUrlSegment("sessionId", sessionId), "GetTranscriptionTasks", ExceptionFactory)).Data;

        /// <summary>Marks a summary task of a transcription done or not</summary>
        public Task SetTranscriptionTaskCompletedAsync(string sessionId, string taskId, bool isCompleted)
        {
            // The task is addressed by both the session id and the task id.
            var request = new RestRequest("/transcriptions/{sessionId}/tasks/{taskId}", Method.Put)
                .AddUrlSegment("sessionId", sessionId)
                .AddUrlSegment("taskId", taskId);
            // The body holds only isCompleted, so the same call marks a task done or not done.
            return Configuration.ApiClient.CallApiAsync<object>(ApiClient.AddJson(request, new { isCompleted }), "SetTranscriptionTaskCompleted", ExceptionFactory);
        }
    }
}
