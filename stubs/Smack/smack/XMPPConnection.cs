// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// What every connection does once its stream is open: listeners, the IQ requests that wait for their answer, and the
// dispatch of each stanza from the server to the stanza listeners and the managers of the connection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using org.jivesoftware.smack.filter;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.packet.id;

namespace org.jivesoftware.smack
{
    public abstract class XMPPConnection
    {
        internal static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(5);

        private readonly Dictionary<StanzaListener, StanzaFilter> _stanzaListeners = new();
        private readonly ConcurrentDictionary<string, TaskCompletionSource<XElement>> _pendingRequests = new();
        private readonly Dictionary<Type, object> _managers = new();

        internal ListenerList<ConnectionListener> ConnectionListeners { get; } = new();

        /// <summary>Every stanza from the server, parsed and as received, for the managers of this connection.</summary>
        internal event Action<Stanza, XElement> StanzaReceived;

        public void addConnectionListener(ConnectionListener listener) => ConnectionListeners.Add(listener);

        public void removeConnectionListener(ConnectionListener listener) => ConnectionListeners.Remove(listener);

        public void addStanzaListener(StanzaListener listener, StanzaFilter filter)
        {
            lock (_stanzaListeners)
            {
                _stanzaListeners[listener] = filter;
            }
        }

        public bool removeStanzaListener(StanzaListener listener)
        {
            lock (_stanzaListeners)
            {
                return _stanzaListeners.Remove(listener);
            }
        }

        public void sendStanza(Stanza stanza) => Send(stanza.toXML().toString());

        internal void Send(XElement element) => Send(element.ToString(SaveOptions.DisableFormatting));

        internal abstract void Send(string xml);

        /// <summary>Sends an IQ get or set and returns the result; an error answer is thrown as XMPPErrorException.</summary>
        internal XElement SendIqRequest(XElement iq, TimeSpan? timeout = null)
        {
            var id = StandardStanzaIdSource.Default.getNewStanzaId();
            iq.SetAttributeValue("id", id);
            var answer = new TaskCompletionSource<XElement>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pendingRequests[id] = answer;
            try
            {
                Send(iq);
                if (!answer.Task.Wait(timeout ?? ReplyTimeout))
                {
                    throw new XMPPException($"No response received within reply timeout. Timeout was {(timeout ?? ReplyTimeout).TotalMilliseconds}ms");
                }
            }
            finally
            {
                _pendingRequests.TryRemove(id, out _);
            }

            var result = answer.Task.Result ?? throw new XMPPException("The connection was closed before the answer came");
            return (string)result.Attribute("type") == "error" ? throw XMPPException.XMPPErrorException.From(result) : result;
        }

        /// <summary>The one manager of its kind for this connection.</summary>
        internal T GetManager<T>(Func<T> create)
        {
            lock (_managers)
            {
                if (!_managers.TryGetValue(typeof(T), out var manager))
                {
                    _managers[typeof(T)] = manager = create();
                }

                return (T)manager;
            }
        }

        internal void Process(XElement element)
        {
            if (element.Name.LocalName == "iq" && (string)element.Attribute("type") is "result" or "error"
                && _pendingRequests.TryRemove((string)element.Attribute("id") ?? string.Empty, out var answer))
            {
                answer.TrySetResult(element);
                return;
            }

            Stanza stanza = null;
            Try(() => stanza = Stanza.Parse(element));
            if (stanza is null)
            {
                return;
            }

            KeyValuePair<StanzaListener, StanzaFilter>[] listeners;
            lock (_stanzaListeners)
            {
                listeners = _stanzaListeners.ToArray();
            }

            foreach (var (listener, filter) in listeners)
            {
                Try(() =>
                {
                    if (filter?.accept(stanza) != false)
                    {
                        listener.processStanza(stanza);
                    }
                });
            }

            foreach (var manager in StanzaReceived?.GetInvocationList().Cast<Action<Stanza, XElement>>() ?? Enumerable.Empty<Action<Stanza, XElement>>())
            {
                Try(() => manager(stanza, element));
            }
        }

        /// <summary>The stream ended: whoever waits for an answer stops waiting.</summary>
        internal void AbortRequests()
        {
            foreach (var answer in _pendingRequests.Values)
            {
                answer.TrySetResult(null);
            }
        }

        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                // a stanza that cannot be read or a listener that fails does not stop the dispatch
            }
        }
    }
}
