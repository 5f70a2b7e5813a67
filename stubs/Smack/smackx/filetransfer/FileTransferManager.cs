// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// File transfer between two logged-in resources, through the server: the offer is an SI file-transfer request
// (XEP-0096) that the receiver answers with a result (accept) or a not-acceptable error (reject); the file then goes as
// an in-band bytestream (XEP-0047) of IQ open/data/close, each answered before the next.
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jxmpp.jid;

namespace org.jivesoftware.smackx.filetransfer
{
    public sealed class FileTransferManager
    {
        internal static readonly XNamespace Si = "http://jabber.org/protocol/si";
        internal static readonly XNamespace FileProfile = "http://jabber.org/protocol/si/profile/file-transfer";
        internal static readonly XNamespace Ibb = "http://jabber.org/protocol/ibb";

        private readonly XMPPConnection _connection;
        private readonly ListenerList<FileTransferListener> _listeners = new();
        private readonly ConcurrentDictionary<string, IncomingFileTransfer> _incoming = new();

        private FileTransferManager(XMPPConnection connection)
        {
            _connection = connection;
            connection.StanzaReceived += OnStanza;
        }

        public static FileTransferManager getInstanceFor(XMPPConnection connection) => connection.GetManager(() => new FileTransferManager(connection));

        public void addFileTransferListener(FileTransferListener listener) => _listeners.Add(listener);

        public void removeFileTransferListener(FileTransferListener listener) => _listeners.Remove(listener);

        /// <summary>
        /// A null userId is not checked here, unlike Smack, which throws IllegalArgumentException
        /// for it.
        /// </summary>
        public OutgoingFileTransfer createOutgoingFileTransfer(EntityFullJid userId) => new(_connection, userId);

        internal void Expect(string streamId, IncomingFileTransfer transfer) => _incoming[streamId] = transfer;

        internal void Forget(string streamId) => _incoming.TryRemove(streamId, out _);

        /// <summary>Answers an IQ set of the peer: a result (with the child, if any) or, with an error element, an error.</summary>
        internal void Answer(XElement iq, XElement error = null, XElement child = null) =>
            _connection.Send(new XElement("iq", new XAttribute("type", error is null ? "result" : "error"), new XAttribute("id", (string)iq.Attribute("id") ?? string.Empty),
                new XAttribute("to", (string)iq.Attribute("from") ?? string.Empty), child, error));

        private void OnStanza(Stanza stanza, XElement iq)
        {
            var payload = stanza is IQ && (string)iq.Attribute("type") == "set" ? iq.Elements().FirstOrDefault() : null;
            if (payload?.Name == Si + "si")
            {
                var request = new FileTransferRequest(this, iq);
                _listeners.Notify(listener => listener.fileTransferRequest(request));
            }
            else if (payload?.Name.Namespace == Ibb)
            {
                var expected = _incoming.TryGetValue((string)payload.Attribute("sid") ?? string.Empty, out var transfer) && transfer.Receive(payload);
                Answer(iq, expected ? null : StanzaError.Create(StanzaError.Condition.item_not_found));
            }
        }
    }

    public interface FileTransferListener
    {
        void fileTransferRequest(FileTransferRequest request);
    }

    public static class FileTransferNegotiator
    {
        /// <summary>Stream files in-band only; this replacement streams in-band in any case.</summary>
        public static bool IBB_ONLY;
    }
}
