// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System.Linq;
using System.Xml.Linq;
using org.jivesoftware.smack.packet;
using org.jxmpp.jid;
using org.jxmpp.jid.impl;
using static org.jivesoftware.smackx.filetransfer.FileTransferManager;

namespace org.jivesoftware.smackx.filetransfer
{
    /// <summary>A peer's offer of a file, to accept or reject.</summary>
    public sealed class FileTransferRequest
    {
        private readonly XElement _file;

        internal FileTransferRequest(FileTransferManager manager, XElement offer)
        {
            Manager = manager;
            Offer = offer;
            _file = offer.Descendants(FileProfile + "file").FirstOrDefault();
        }

        internal FileTransferManager Manager { get; }

        internal XElement Offer { get; }

        internal long FileSize => (long?)_file?.Attribute("size") ?? 0;

        public string getFileName() => (string)_file?.Attribute("name");

        public string getStreamID() => (string)Offer.Element(Si + "si")?.Attribute("id");

        public Jid getRequestor() => JidCreate.from((string)Offer.Attribute("from"));

        /// <summary>The transfer to receive the file with; the offer is answered when it starts (receiveFile).</summary>
        public IncomingFileTransfer accept() => new(this);

        public void reject() => Manager.Answer(Offer, StanzaError.Create(StanzaError.Condition.not_acceptable));
    }
}
