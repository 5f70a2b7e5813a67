// Stand-in for the PBX: one client connection. It opens the stream, checks the SASL PLAIN login against the users,
// binds the resource and then answers the UCI requests (<iq> with <request xmlns='urn:cyteren:uci:v30'>) and sends
// the events (<message> with <event>). Other stanzas go to HandleStanza, the place for chat routing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.v30.client.transport.xmpp;

namespace PbxStandIn
{
    public sealed partial class PbxSession
    {
        private readonly TcpClient _client;
        private readonly PbxState _state;
        private readonly XmppStream _stream;
        private UciRequests _requests;

        internal PbxSession(TcpClient client, PbxState state)
        {
            _client = client;
            _state = state;
            _stream = new XmppStream(client.GetStream());
        }

        /// <summary>The logged-in user, null before the login.</summary>
        public PbxUser User { get; private set; }

        /// <summary>The bound resource (the client's application name).</summary>
        public string Resource { get; private set; }

        /// <summary>The event interfaces this session subscribed to, by name.</summary>
        internal HashSet<string> SubscribedEvents { get; } = new();

        /// <summary>The accounts whose user states this session watches.</summary>
        internal HashSet<int> WatchedAccounts { get; } = new();

        /// <summary>The modules whose state changes this session asked for.</summary>
        internal HashSet<string> WatchedModules { get; } = new();

        internal void Run()
        {
            try
            {
                _stream.ReadHeader();
                _stream.WriteHeader($"from='{_state.Host}' id='{Guid.NewGuid():N}'");
                _stream.Write(new XElement(XmppStream.Streams + "features",
                    new XElement(XmppStream.Sasl + "mechanisms", new XElement(XmppStream.Sasl + "mechanism", "PLAIN"))));
                if (!Login())
                {
                    return;
                }

                for (var stanza = _stream.ReadStanza(); stanza != null; stanza = _stream.ReadStanza())
                {
                    HandleStanza(stanza);
                }
            }
            catch (Exception)
            {
                // the client went away
            }
            finally
            {
                EndChat();
                _state.RemoveSession(this);
                _stream.Dispose();
                _client.Dispose();
            }
        }

        internal void Close() => _client.Dispose();

        internal void SendEvent(MethodInfo eventMethod, object[] args) =>
            Send(new XElement("message", new XAttribute("to", $"{User.JabberId}/{Resource}"),
                new XElement(XmppStream.Uci + "event", new XAttribute("interface", eventMethod.DeclaringType!.Name),
                    new XAttribute("method", eventMethod.Name), UciJson.WriteArgs(args, eventMethod.GetParameters()))));

        private bool Login()
        {
            var auth = _stream.ReadStanza();
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(auth?.Value ?? string.Empty)).Split('\0');
            // Only the login name and secret are checked; the authorization identity in front of
            // them is ignored, whereas an XMPP server refuses one that the user may not act as.
            var user = credentials.Length == 3 ? _state.FindUser(credentials[1]) : null;
            if (user is null || user.Secret != credentials[2])
            {
                _stream.Write(new XElement(XmppStream.Sasl + "failure", new XElement(XmppStream.Sasl + "not-authorized")));
                return false;
            }

            _stream.Write(new XElement(XmppStream.Sasl + "success"));
            var bind = _stream.ReadStanza();
            User = user;
            Resource = (string)bind?.Descendants(XmppStream.Bind + "resource").FirstOrDefault() ?? Guid.NewGuid().ToString("N");
            _requests = new UciRequests(_state, this);
            _state.AddSession(this);
            _stream.Write(new XElement("iq", new XAttribute("type", "result"), new XAttribute("id", (string)bind?.Attribute("id") ?? "bind"),
                new XElement(XmppStream.Bind + "bind", new XElement(XmppStream.Bind + "jid", $"{User.JabberId}/{Resource}"))));
            return true;
        }

        /// <summary>UCI requests are answered here; chat stanzas (message, presence, roster, MUC, archive) go to
        /// HandleChatStanza (PbxSession.Chat.cs).</summary>
        private void HandleStanza(XElement stanza)
        {
            if (stanza.Name.LocalName == "iq" && stanza.Element(XmppStream.Uci + "request") is { } request)
            {
                _stream.Write(Answer(stanza, request));
            }
            else
            {
                HandleChatStanza(stanza);
            }
        }

        private XElement Answer(XElement iq, XElement request)
        {
            var reply = new XElement("iq", new XAttribute("id", (string)iq.Attribute("id") ?? string.Empty), new XAttribute("type", "result"));
            try
            {
                var interfaceName = (string)request.Attribute("interface");
                var methodName = (string)request.Attribute("method");
                var args = JsonArgs(request.Value);
                var method = interfaceName == "UciProxy"
                    ? typeof(UciRequests).GetMethod(methodName)
                    : typeof(UciCallRequests).Assembly.GetType($"{typeof(UciCallRequests).Namespace}.{interfaceName}")?
                        .GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args);
                if (method is null)
                {
                    throw new UciError(404, $"No processor found for the identifier {interfaceName}.{methodName}");
                }

                object result;
                lock (_state)
                {
                    result = method.Invoke(_requests, UciJson.ReadArgs(request.Value, method.GetParameters()));
                }

                reply.Add(new XElement(XmppStream.Uci + "response", UciJson.Write(result, method.ReturnType)));
            }
            catch (Exception ex)
            {
                var error = (ex as TargetInvocationException)?.InnerException ?? ex;
                reply.SetAttributeValue("type", "error");
                reply.Add(new XElement("error", new XAttribute("type", "cancel"), new XAttribute("code", (error as UciError)?.Code ?? 500),
                    new XElement(XmppStream.Stanzas + "text", error.Message)));
            }

            return reply;
        }

        private static int JsonArgs(string json) => Newtonsoft.Json.Linq.JArray.Parse(string.IsNullOrEmpty(json) ? "[]" : json).Count;
    }

    /// <summary>A request the PBX refuses, with the error code the client sees in its RpcException.</summary>
    public class UciError : Exception
    {
        public UciError(int code, string message) : base(message) => Code = code;

        public int Code { get; }
    }
}
