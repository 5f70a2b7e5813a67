/*
 * Sends and receives files over the XMPP connection held by ChatService and reports their progress
 * through FileTransferDetails objects stored in Peer2PeerChatSession. Initialize must run after
 * the connection exists; it registers this object as the listener that receives incoming requests.
 * Incoming requests wait in a dictionary keyed by stream ID until ReceiveFile or RejectFile
 * removes them, or UnInitialize rejects them all. Sending and receiving each return at once and
 * run on a background task that polls the transfer every 250 ms, updates the details, posts a chat
 * message with the result, and finally removes the details from the session.
 */
using java.io;
using NLog;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.filetransfer;
using org.jxmpp.jid;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Localization;
using CYTEREN.Utils;
using System.Collections.Concurrent;
using System.IO;
using IOFile = System.IO.File;
using Task = global::System.Threading.Tasks.Task;

namespace CYTEREN.Domain.Services.Chat;

public class FileTransferController : FileTransferListener, IDisposable
{
    private readonly ILogger _logger;
    private readonly ChatService _chatService;
    private FileTransferManager _fileTransferManager;
    /// <summary>
    /// Incoming requests that are neither accepted nor rejected yet, keyed by stream ID; removing
    /// an entry is what decides which single caller may accept or reject it.
    /// </summary>
    private readonly ConcurrentDictionary<string, FileTransferRequest> _pendingFileTransferRequests = new();

    public FileTransferController(ChatService chatService, string agentName)
    {
        _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass(agentName);
        _chatService = chatService;
    }

    public void Dispose() => UnInitialize();


    public void Initialize()
    {
        // Clears any earlier registration first, so calling Initialize again (for example after a
        // reconnect) does not leave a listener on an old manager.
        UnInitialize();
        _fileTransferManager = FileTransferManager.getInstanceFor(_chatService.OpenFireConnection);
        _fileTransferManager.addFileTransferListener(this);
        // This static flag restricts negotiation to in-band bytestreams and affects every transfer
        // in the process, not only this controller's.
        FileTransferNegotiator.IBB_ONLY = true;
    }


    public void UnInitialize()
    {
        // Rejects each waiting request so the sender is told, then forgets them; outgoing
        // transfers already running are left alone.
        foreach (var fileTransferRequest in _pendingFileTransferRequests.Values)
        {
            fileTransferRequest.reject();
        }

        _pendingFileTransferRequests.Clear();
        _fileTransferManager?.removeFileTransferListener(this);
        _fileTransferManager = null;
    }


    internal FileTransferDetails SendFile(Peer2PeerChatSession chatSession, string localFileFullPath)
    {
        // Outgoing details carry an empty stream ID; the status set below is the result when no
        // transfer starts, otherwise the background task updates it.
        var fileTransferDetails = new FileTransferDetails(localFileFullPath, true, string.Empty);
        if (_chatService?.OpenFireConnection is null)
        {
            fileTransferDetails.FileTransferStatus = FileTransferStatus.NotConnected;
        }
        else
        {
            // A bare JID has no full form, so this is null when FindFileTransferDestinationJid
            // falls back to the bare JID, and that case ends as NoDestinationWithResource.
            fileTransferDetails.FullJabberId = FindFileTransferDestinationJid(chatSession).asEntityFullJidIfPossible();
            if (fileTransferDetails.FullJabberId is null || !fileTransferDetails.FullJabberId.hasResource())
            {
                fileTransferDetails.FileTransferStatus = FileTransferStatus.NoDestinationWithResource;
            }
            else if (!IOFile.Exists(localFileFullPath))
            {
                _logger.Info("File not found. Ignore file transfer request.");
                fileTransferDetails.FileTransferStatus = FileTransferStatus.FileNotFound;
            }
            else
            {
                // Returns right away; the caller sees the same details object change as the
                // background task runs.
                SendFile(chatSession, fileTransferDetails);
            }
        }

        return fileTransferDetails;
    }

    /// <summary>
    /// The stock smack library cannot handle a full jabber id in the sendFile.
    /// We have to provide the BareJabberId AND a resource.
    /// In addition, we have to ensure that the destination has sent at least one directed presence.
    /// </summary>
    private Jid FindFileTransferDestinationJid(Peer2PeerChatSession chatSession)
    {
        var presencesForJabberId = _chatService.RosterController.GetPresencesForJabberId(chatSession.PeerBareJid);
        // Prefer the resource the peer last wrote from, but only while it still has a presence in
        // the roster.
        if (presencesForJabberId.Any(rosterPresence => rosterPresence.Jid.HasEqualValue(chatSession.LastReceivedJabberId)))
        {
            // use last known value
            return chatSession.LastReceivedJabberId;
        }

        // Next choice: the first presence flagged as a CYTEREN client, whose resource is likely to
        // accept the transfer.
        foreach (var rosterPresence in presencesForJabberId.Where(rosterPresence => rosterPresence.IsCyterenClient))
        {
            return rosterPresence.Jid;
        }

        // Otherwise take any presence that carries a resource.
        foreach (var rosterPresence in presencesForJabberId.Where(rosterPresence => rosterPresence.Jid.hasResource()))
        {
            return rosterPresence.Jid;
        }

        // Last resort: the bare JID, which the caller then rejects because it has no resource.
        return chatSession.PeerBareJid;
    }

    private void SendFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails)
    {
        Task.Run(() =>
        {
            try
            {
                // The details are listed in the session before the transfer starts, and the
                // finally block removes them on every exit path.
                chatSession.AddOutgoingFileTransfer(fileTransferDetails);
                var fi = new FileInfo(fileTransferDetails.LocalFileFullPath);
                var fileSize = fi.Length;
                var file = new java.io.File(fileTransferDetails.LocalFileFullPath);
                var outgoingFileTransfer = _fileTransferManager.createOutgoingFileTransfer(fileTransferDetails.FullJabberId);
                _logger.Info($"Send {fileTransferDetails.LocalFileFullPath}, size {fileSize} to {fileTransferDetails.FullJabberId.toString()}");
                outgoingFileTransfer.sendFile(file, fi.Name);
                // The status and progress are copied on each 250 ms tick; progress is a 0 to 1
                // fraction, so 0.42 shows as 42.
                while (!outgoingFileTransfer.isDone())
                {
                    fileTransferDetails.FileTransferStatus = GetFileTransferStatus(outgoingFileTransfer);
                    fileTransferDetails.Progress = outgoingFileTransfer.getProgress() * 100;
                    global::System.Threading.Thread.Sleep(250);
                }

                _logger.Info($"File transfer done. Status: {outgoingFileTransfer.getStatus()}");

                // Reads the status once more after the loop, because the last tick may have been
                // taken before the transfer finished.
                fileTransferDetails.FileTransferStatus = GetFileTransferStatus(outgoingFileTransfer);
                var uri = new Uri(fileTransferDetails.LocalFileFullPath);
                var link = uri.AbsoluteUri;
                string fileTransferMessageText;
                switch (fileTransferDetails.FileTransferStatus)
                {
                    case FileTransferStatus.Complete:
                        fileTransferDetails.Progress = 100;
                        fileTransferMessageText = "{0}";
                        break;
                    case FileTransferStatus.Refused:
                        fileTransferMessageText = LocalizationResource.ChatMessageFileTransferRefused;
                        break;
                    case FileTransferStatus.Cancelled:
                        fileTransferMessageText = LocalizationResource.ChatMessageFileTransferCancelled;
                        break;
                    default:
                        fileTransferMessageText = LocalizationResource.ChatMessageSentFileError;
                        break;
                }

                chatSession.AddSentChatMessage(Guid.NewGuid().ToString(), string.Format(fileTransferMessageText, link), DateTime.Now);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Could not send file.");
                // Also reached when the file disappears between the existence check and the
                // FileInfo read, or when no message can be posted.
                fileTransferDetails.FileTransferStatus = FileTransferStatus.Error;
            }
            finally
            {
                chatSession.RemoveOutgoingFileTransfer(fileTransferDetails);
            }
        });
    }

    private static FileTransferStatus GetFileTransferStatus(FileTransfer fileTransfer)
    {
        // The cast relies on FileTransferStatus listing its members in the same order as the
        // library's FileTransfer.Status enum.
        var status = (FileTransferStatus)fileTransfer.getStatus().ordinal();
        // A not_acceptable stanza error from the peer means it declined the file, so it is
        // reported as Refused instead of a generic Error.
        if (status == FileTransferStatus.Error && fileTransfer.getException() is XMPPException.XMPPErrorException xmppErrorException && xmppErrorException.getStanzaError().getCondition() == StanzaError.Condition.not_acceptable)
        {
            // Be aware that message is translated into multiple languages, so we have to compare with Condition
            status = FileTransferStatus.Refused;
        }

        return status;
    }

    /// <summary>
    /// Called by the library for each incoming request; the work runs on a task so the library's
    /// thread is not held while a chat session is opened.
    /// </summary>
    public void fileTransferRequest(FileTransferRequest fileTransferRequest)
    {
        Task.Run(async () =>
        {
            try
            {
                var fileName = fileTransferRequest.getFileName();
                _logger.Info($"fileTransferRequest {fileName}, {fileTransferRequest.getStreamID()}, {fileTransferRequest.getRequestor()}");
                if (string.IsNullOrEmpty(fileName))
                {
                    _logger.Warn("Reject file transfer request without file name.");
                    fileTransferRequest.reject();

                    return;
                }

                // If a request with the same stream ID is already waiting, the first one stays and
                // this one is not stored.
                _pendingFileTransferRequests.TryAdd(fileTransferRequest.getStreamID(), fileTransferRequest);

                var chatSession = await _chatService.OpenPeer2PeerChatSessionAsync(fileTransferRequest.getRequestor().asBareJid(), true, false);
                if (chatSession is null)
                {
                    // The request stays in the pending dictionary without being shown, until
                    // UnInitialize rejects it.
                    return;
                }

                var fileTransferDetails = new FileTransferDetails(fileName, false, fileTransferRequest.getStreamID());
                chatSession.AddIncomingFileTransfer(fileTransferDetails);
                // Image files are accepted without asking when that option is on; other files wait
                // for the user to call ReceiveFile or RejectFile.
                if (_chatService.AutoAcceptImageFiles && fileName.IsImageFilename())
                {
                    ReceiveFile(chatSession, fileTransferDetails, _chatService.ReceivedFilesFolder);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Could not enqueue file transfer request");
            }
        });
    }

    internal void RejectFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails)
    {
        // Details without a stream ID belong to an outgoing transfer, which cannot be rejected
        // here.
        if (string.IsNullOrEmpty(fileTransferDetails.StreamId))
        {
            return;
        }

        _logger.Info("RejectFile " + fileTransferDetails.StreamId);
        try
        {
            // If ReceiveFile already took the request, or it was never stored, nothing is
            // rejected, but the details are still removed from the session in the finally block.
            if (!_pendingFileTransferRequests.TryRemove(fileTransferDetails.StreamId, out var fileTransferRequest))
            {
                return;
            }

            fileTransferRequest.reject();
            fileTransferDetails.FileTransferStatus = FileTransferStatus.Refused;
        }
        catch (Exception e)
        {
            _logger.Error(e, "Could not reject file transfer request");
        }
        finally
        {
            chatSession.RemoveIncomingFileTransfer(fileTransferDetails);
        }
    }

    internal FileTransferDetails ReceiveFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails, string destinationFolder)
    {
        // Cases to abort                
        if (chatSession is null)
        {
            fileTransferDetails.FileTransferStatus = FileTransferStatus.Error;
            return fileTransferDetails;
        }

        if (string.IsNullOrEmpty(destinationFolder))
        {
            _logger.Error("Download directory " + destinationFolder + " not provided. Reject file transfer request.");
            fileTransferDetails.FileTransferStatus = FileTransferStatus.FolderNotFound;

            return fileTransferDetails;
        }

        if (string.IsNullOrEmpty(fileTransferDetails.StreamId))
        {
            fileTransferDetails.FileTransferStatus = FileTransferStatus.StreamNotFound;
            chatSession.RemoveIncomingFileTransfer(fileTransferDetails);

            return fileTransferDetails;
        }

        _logger.Info("AcceptFile " + fileTransferDetails.StreamId);

        // Removing the entry makes sure a request is accepted at most once, even if ReceiveFile
        // and RejectFile race for the same stream ID.
        if (!_pendingFileTransferRequests.TryRemove(fileTransferDetails.StreamId, out var fileTransferRequest))
        {
            fileTransferDetails.FileTransferStatus = FileTransferStatus.StreamNotFound;
            chatSession.RemoveIncomingFileTransfer(fileTransferDetails);

            return fileTransferDetails;
        }

        // Processing
        CommonUtils.TryCreateDirectoryIfNotExists(destinationFolder);
        if (!Directory.Exists(destinationFolder))
        {
            _logger.Error("Download directory " + destinationFolder + " does not exist. Reject file transfer request.");
            fileTransferRequest.reject();
            fileTransferDetails.FileTransferStatus = FileTransferStatus.FolderNotFound;
            chatSession.RemoveIncomingFileTransfer(fileTransferDetails);

            return fileTransferDetails;
        }

        // GetFileName drops any directory part the sender put in the name, so the file is always
        // written into destinationFolder.
        var originalFileName = Path.GetFileName(fileTransferRequest.getFileName());
        var originalFileNameWithoutExtension = Path.GetFileNameWithoutExtension(originalFileName);
        var fileExtension = Path.GetExtension(originalFileName);
        var localFullPath = "";
        // Finds a free name by adding a counter: if photo.jpg exists, photo-1.jpg is tried, then
        // photo-2.jpg. If every candidate up to photo-999.jpg exists, the loop ends with that last
        // candidate.
        for (var i = 0; i < 1000; i++)
        {
            if (i == 0)
            {
                localFullPath = Path.Combine(destinationFolder, originalFileName);
            }
            else
            {
                var newFileName = $"{originalFileNameWithoutExtension}-{i}{fileExtension}";
                localFullPath = Path.Combine(destinationFolder, newFileName);
            }

            if (!IOFile.Exists(localFullPath))
            {
                // Found valid file name
                break;
            }
        }

        fileTransferDetails.LocalFileFullPath = localFullPath;
        // Starts the transfer in the background and returns at once with LocalFileFullPath already
        // set.
        ReceiveFile(chatSession, fileTransferDetails, fileTransferRequest);

        return fileTransferDetails;
    }

    private void ReceiveFile(Peer2PeerChatSession chatSession, FileTransferDetails fileTransferDetails, FileTransferRequest fileTransferRequest)
    {
        Task.Run(() =>
        {
            _logger.Info("");
            var lastTransferred = 0.0;
            try
            {
                fileTransferDetails.FileTransferStatus = FileTransferStatus.Initial;
                var incomingFileTransfer = fileTransferRequest.accept();
                var senderJabberId = fileTransferRequest.getRequestor();
                _logger.Trace("Create local file " + fileTransferDetails.LocalFileFullPath);
                var file = new java.io.File(fileTransferDetails.LocalFileFullPath);
                // The local file is created before receiving starts, which keeps the chosen name
                // taken while data arrives.
                file.createNewFile();
                var fileSize = incomingFileTransfer.getFileSize();
                _logger.Info($"Receive file {fileTransferDetails.LocalFileFullPath}, size {fileSize}");
                incomingFileTransfer.receiveFile(file);
                var pendingSince = TimeSpan.Zero;
                while (!incomingFileTransfer.isDone())
                {
                    var progress = incomingFileTransfer.getProgress();
                    fileTransferDetails.Progress = progress * 100;
                    fileTransferDetails.FileTransferStatus = GetFileTransferStatus(incomingFileTransfer);
                    // Stall detection: the clock starts when progress stops changing and is reset
                    // when it moves again. For example, if progress stays at 0.30 from 10:00:00,
                    // the transfer is cancelled once the measured gap reaches 15 seconds.
                    if (lastTransferred.Equals(progress))
                    {
                        if (pendingSince == TimeSpan.Zero)
                        {
                            pendingSince = DateTime.Now.TimeOfDay;
                        }
                        else if ((DateTime.Now.TimeOfDay - pendingSince).Seconds >= 15)
                        {
                            _logger.Trace($"The file transfer is pending, but the time limit has expired, so the transfer will be canceled. Current state: {incomingFileTransfer.getStatus()}");
                            incomingFileTransfer.cancel();
                            break;
                        }
                    }
                    else
                    {
                        lastTransferred = progress;
                        pendingSince = TimeSpan.Zero;
                    }

                    global::System.Threading.Thread.Sleep(250);
                }

                // After a cancel here, this reads the status the library reports for the cancelled
                // transfer, which then produces the error message below.
                fileTransferDetails.FileTransferStatus = GetFileTransferStatus(incomingFileTransfer);
                _logger.Info($"Receiving file {fileTransferDetails.LocalFileFullPath} completed with state {fileTransferDetails.FileTransferStatus}");
                string text;
                if (fileTransferDetails.FileTransferStatus == FileTransferStatus.Complete)
                {
                    var uri = new Uri(fileTransferDetails.LocalFileFullPath);
                    var link = uri.AbsoluteUri;
                    // The image or file text is formatted with the sender's file name as the first
                    // argument and the local file URI as the second.
                    text = string.Format(fileTransferDetails.LocalFileFullPath.IsImageFilename() ? LocalizationResource.ChatMessageReceivedImage : LocalizationResource.ChatMessageReceivedFile, fileTransferRequest.getFileName(), link);
                    fileTransferDetails.Progress = 100;
                }
                else
                {
                    text = string.Format(LocalizationResource.ChatMessageReceivedFileError, fileTransferRequest.getFileName());
                }

                // The result is posted as a message from the peer's bare JID, so it appears in the
                // conversation like a message the peer sent.
                chatSession.AddReceivedChatMessage(senderJabberId.asBareJid(), Guid.NewGuid().ToString(), text, DateTime.Now, chatSession.PeerName, false);
            }
            catch (Exception e)
            {
                // Here the status keeps its last polled value; no chat message is posted, but the
                // finally block still removes the details.
                _logger.Error(e, "Could not accept file transfer request.");
            }
            finally
            {
                chatSession.RemoveIncomingFileTransfer(fileTransferDetails);
            }
        });
    }
}
