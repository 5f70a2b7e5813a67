// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet.id;
using org.jxmpp.jid;
using static org.jivesoftware.smackx.filetransfer.FileTransferManager;

namespace org.jivesoftware.smackx.filetransfer
{
    public sealed class OutgoingFileTransfer : FileTransfer
    {
        private const int BlockSize = 4096;

        /// <summary>How long the peer's user may take to accept or reject the offer.</summary>
        private static readonly TimeSpan OfferTimeout = TimeSpan.FromMinutes(5);

        private readonly XMPPConnection _connection;
        private readonly EntityFullJid _peer;

        internal OutgoingFileTransfer(XMPPConnection connection, EntityFullJid peer)
        {
            _connection = connection;
            _peer = peer;
        }

        /// <summary>Offers the file and, once accepted, sends it; all in the background, the status tells how far it got.</summary>
        public void sendFile(java.io.File file, string description) => Task.Run(() =>
        {
            try
            {
                // A missing or unreadable file shows up only as a failed status, because the check
                // runs inside the background task. Smack's sendFile throws
                // IllegalArgumentException right away.
                var path = file.getPath();
                var streamId = StandardStanzaIdSource.Default.getNewStanzaId();
                using var input = File.OpenRead(path);
                FileSize = input.Length;
                SetStatus(Status.negotiating_transfer);
                Request(new XElement(Si + "si", new XAttribute("id", streamId), new XAttribute("profile", FileProfile.NamespaceName),
                    new XElement(FileProfile + "file", new XAttribute("name", Path.GetFileName(path)), new XAttribute("size", FileSize),
                        new XElement(FileProfile + "desc", description))), OfferTimeout);
                SetStatus(Status.negotiated);
                // Only an in-band bytestream over iq stanzas is opened, and the offer carries no
                // stream-method negotiation. Smack negotiates the method and prefers SOCKS5
                // bytestreams, using in-band ones as a fallback.
                Request(new XElement(Ibb + "open", new XAttribute("sid", streamId), new XAttribute("block-size", BlockSize), new XAttribute("stanza", "iq")));
                SetStatus(Status.in_progress);
                var block = new byte[BlockSize];
                for (int read, seq = 0; (read = input.Read(block, 0, BlockSize)) > 0; seq = (seq + 1) % 65536)
                {
                    Request(new XElement(Ibb + "data", new XAttribute("sid", streamId), new XAttribute("seq", seq), Convert.ToBase64String(block, 0, read)));
                    Transferred += read;
                }

                Request(new XElement(Ibb + "close", new XAttribute("sid", streamId)));
                SetStatus(Status.complete);
            }
            catch (Exception ex)
            {
                Fail(ex);
            }
        });

        private void Request(XElement payload, TimeSpan? timeout = null) =>
            _connection.SendIqRequest(new XElement("iq", new XAttribute("type", "set"), new XAttribute("to", _peer.toString()), payload), timeout);
    }
}
