// Stand-in for the vendor's UCI client library (IKVM-converted Java): the proxy to the PBX. Request interfaces are
// implemented generically (UciRequestProxy); events are handed, in order, to the subscribed listeners' methods of
// the same name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.v30.client.transport.xmpp;

namespace de.cyteren.integration.uci.v30.client
{
    public class UciProxy
    {
        private readonly XmppUcpTransportFactory _settings;
        private readonly string _loginId;
        private readonly string _secret;
        private readonly XmppUcpTransport _transport = new();
        private readonly List<UciConnectionEvents> _connectionListeners = new();
        private readonly Dictionary<Type, List<object>> _eventListeners = new();
        private Task _dispatching = Task.CompletedTask;

        internal UciProxy(XmppUcpTransportFactory settings, string loginId, string secret)
        {
            _settings = settings;
            _loginId = loginId;
            _secret = secret;
            _transport.EventReceived += uciEvent => Dispatch(() => DeliverEvent(uciEvent));
            _transport.Closed += () => Dispatch(() => ForEachConnectionListener(listener => listener.receiveConnectionState(false)));
        }

        public void addConnectionEventListener(UciConnectionEvents listener)
        {
            lock (_connectionListeners)
            {
                _connectionListeners.Add(listener);
            }
        }

        public void removeConnectionEventListener(UciConnectionEvents listener)
        {
            lock (_connectionListeners)
            {
                _connectionListeners.Remove(listener);
            }
        }

        /// <summary>Logs in in the background; the outcome reaches the connection listeners.</summary>
        public void connectAsync() => Task.Run(() =>
        {
            try
            {
                _transport.Open(_settings, _loginId, _secret);
                Dispatch(() => ForEachConnectionListener(listener => listener.receiveConnectionState(true)));
            }
            catch (Exception ex)
            {
                var failure = ex as UcpConnectionFailedException ?? new UcpConnectionFailedException(0, "Not connected to server.", ex);
                Dispatch(() => ForEachConnectionListener(listener => listener.receiveConnectionError(failure)));
            }
        });

        public void disconnect() => _transport.Close();

        public bool providesEvents(Type eventsType) => eventsType.IsInterface && eventsType.Namespace == typeof(UciCallEvents).Namespace;

        public bool providesRequests(Type requestsType) => requestsType.IsInterface && requestsType.Namespace == typeof(UciCallRequests).Namespace;

        public object getRequests(Type requestsType) => UciRequestProxy.Create(requestsType, _transport);

        public void subscribeEvents(object listener, Type eventsType)
        {
            lock (_eventListeners)
            {
                if (!_eventListeners.TryGetValue(eventsType, out var listeners))
                {
                    _eventListeners[eventsType] = listeners = new List<object>();
                }

                listeners.Add(listener);
            }

            _transport.Call(nameof(UciProxy), nameof(subscribeEvents), UciJson.Write(new[] { eventsType.Name }, typeof(string[])));
        }

        public void subscribeEventsAsync(object listener, Type eventsType) => Task.Run(() => subscribeEvents(listener, eventsType));

        public void unsubscibeEvents(object listener, Type eventsType)
        {
            lock (_eventListeners)
            {
                if (!_eventListeners.TryGetValue(eventsType, out var listeners) || !listeners.Remove(listener) || listeners.Count > 0)
                {
                    return;
                }

                _eventListeners.Remove(eventsType);
            }

            _transport.Call(nameof(UciProxy), "unsubscribeEvents", UciJson.Write(new[] { eventsType.Name }, typeof(string[])));
        }

        private void DeliverEvent(XElement uciEvent)
        {
            var eventsType = typeof(UciCallEvents).Assembly.GetType($"{typeof(UciCallEvents).Namespace}.{(string)uciEvent.Attribute("interface")}");
            var method = eventsType?.GetMethod((string)uciEvent.Attribute("method"));
            if (method is null)
            {
                return;
            }

            object[] listeners;
            lock (_eventListeners)
            {
                listeners = _eventListeners.TryGetValue(eventsType, out var subscribed) ? subscribed.ToArray() : Array.Empty<object>();
            }

            var parameters = method.GetParameters();
            var args = UciJson.ReadArgs(uciEvent.Value, parameters);
            foreach (var listener in listeners)
            {
                // the listener need not declare the interface: its public method of that name and signature is called
                listener.GetType().GetMethod(method.Name, parameters.Select(p => p.ParameterType).ToArray())?.Invoke(listener, args);
            }
        }

        private void ForEachConnectionListener(Action<UciConnectionEvents> action)
        {
            UciConnectionEvents[] listeners;
            lock (_connectionListeners)
            {
                listeners = _connectionListeners.ToArray();
            }

            foreach (var listener in listeners)
            {
                action(listener);
            }
        }

        /// <summary>Calls back one at a time and in order, away from the reading thread.</summary>
        private void Dispatch(Action callback)
        {
            lock (_connectionListeners)
            {
                _dispatching = _dispatching.ContinueWith(_ =>
                {
                    try
                    {
                        callback();
                    }
                    catch (Exception)
                    {
                        // a listener's failure does not stop the others
                    }
                });
            }
        }
    }
}
