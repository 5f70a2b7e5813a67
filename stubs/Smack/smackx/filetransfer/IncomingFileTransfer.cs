// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System;
using System.IO;
using System.Xml.Linq;
using static org.jivesoftware.smackx.filetransfer.FileTransferManager;

namespace org.jivesoftware.smackx.filetransfer
{
    /// <summary>
    /// Unlike Smack, which negotiates and writes the file on a thread of its own, this stub writes
    /// each in-band data element on the thread delivering the stanza; once done, the transfer
    /// refuses further elements.
    /// </summary>
    public sealed class IncomingFileTransfer : FileTransfer
    {
        private readonly FileTransferRequest _request;
        private FileStream _file;

        internal IncomingFileTransfer(FileTransferRequest request)
        {
            _request = request;
            FileSize = request.FileSize;
        }

        public long getFileSize() => FileSize;

        /// <summary>Accepts the offer; what the peer then streams is written to the file in the background.</summary>
        public void receiveFile(java.io.File file)
        {
            lock (this)
            {
                _file = new FileStream(file.getPath(), FileMode.Create, FileAccess.Write);
                SetStatus(Status.negotiating_stream);
                _request.Manager.Expect(_request.getStreamID(), this);
            }

            _request.Manager.Answer(_request.Offer, child: new XElement(Si + "si"));
        }

        public void cancel()
        {
            lock (this)
            {
                SetStatus(Status.cancelled);
                Close();
            }
        }

        /// <summary>An element of the peer's stream (open, data, close); false when it is not, or no longer, taken.</summary>
        internal bool Receive(XElement payload)
        {
            lock (this)
            {
                if (isDone())
                {
                    return false;
                }

                try
                {
                    switch (payload.Name.LocalName)
                    {
                        case "open":
                            SetStatus(Status.in_progress);
                            break;
                        case "data":
                            var bytes = Convert.FromBase64String(payload.Value);
                            _file.Write(bytes, 0, bytes.Length);
                            Transferred += bytes.Length;
                            break;
                        case "close":
                            Close();
                            SetStatus(Status.complete);
                            break;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Close();
                    Fail(ex);
                    return false;
                }
            }
        }

        private void Close()
        {
            _file?.Dispose();
            _request.Manager.Forget(_request.getStreamID());
        }
    }
}
