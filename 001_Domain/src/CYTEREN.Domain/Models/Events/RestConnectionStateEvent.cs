/*
 * Connection event that reports a REST connection state and a connected flag, optionally with a
 * client Configuration or with an error code and message. Each constructor fills only its own
 * extras, so receivers see a null Configuration, a zero ErrorCode and a null ErrorMessage whenever
 * the constructor that sets them was not used. Only ConnectionState and RestConnected can be
 * changed after construction.
 */
using IO.Swagger.Client;

namespace CYTEREN.Domain.Models.Events
{
    public class RestConnectionStateEvent : EventBase
    {
        public RestConnectionState ConnectionState { get; set; }

        public bool RestConnected { get; set; }

        public Configuration Configuration { get; }

        public int ErrorCode { get; }

        public string ErrorMessage { get; }

        public override EventType EventType => EventType.RestConnectionStateEvent;

        public override EventTypeFilter EventFilter => EventTypeFilter.ConnectionEvents;

        internal RestConnectionStateEvent(RestConnectionState connectionState, bool restConnected)
        {
            ConnectionState = connectionState;
            RestConnected = restConnected;
        }

        internal RestConnectionStateEvent(RestConnectionState connectionState, bool restConnected, Configuration configuration)
        {
            ConnectionState = connectionState;
            RestConnected = restConnected;
            Configuration = configuration;
        }

        internal RestConnectionStateEvent(RestConnectionState connectionState, bool restConnected, int errorCode, string errorMessage)
        {
            ConnectionState = connectionState;
            RestConnected = restConnected;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
    }
}
