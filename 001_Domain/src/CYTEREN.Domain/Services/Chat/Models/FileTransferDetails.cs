/*
 * Holds the state of one file transfer and publishes changes to it as observables. Setting
 * FileTransferStatus or Progress pushes the new value into a ReplaySubject of size one. A
 * subscriber therefore gets the latest value at once and then every later change. Failed groups
 * the statuses that count as failure.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using org.jxmpp.jid;

namespace CYTEREN.Domain.Services.Chat.Models
{
    public class FileTransferDetails
    {
        private double _progress;
        private readonly ISubject<double> _hasProgressChanged = new ReplaySubject<double>(1);
        private FileTransferStatus _status = FileTransferStatus.Initial;
        private readonly ISubject<FileTransferStatus> _hasStatusChanged = new ReplaySubject<FileTransferStatus>(1);

        internal FileTransferDetails(string localFileFullPath, bool outgoing, string streamId)
        {
            LocalFileFullPath = localFileFullPath;
            Outgoing = outgoing;
            // Outgoing transfers start in Preflight and incoming ones in SlotsRequested. Because
            // this differs from the Initial field default, the setter publishes it at once.
            FileTransferStatus = outgoing
                ? FileTransferStatus.Preflight
                : FileTransferStatus.SlotsRequested;
            // Progress has no equality check, so this 0 is published too, and any later
            // assignment, even of the same value, notifies again.
            Progress = 0;
            StreamId = streamId;
        }

        internal EntityFullJid FullJabberId { get; set; }

        internal string StreamId { get; }

        public string LocalFileFullPath { get; internal set; }

        public bool Outgoing { get; }
        public FileTransferStatus FileTransferStatus
        {
            get => _status;
            internal set
            {
                // Assigning the current status again is dropped, so subscribers see a status only
                // when it changes.
                if (value == _status) return;
                _status = value;
                _hasStatusChanged.OnNext(value);
            }
        }

        public bool Failed
        {
            get
            {
                switch (FileTransferStatus)
                {
                    case FileTransferStatus.Error:
                    case FileTransferStatus.Refused:
                    case FileTransferStatus.Cancelled:
                    case FileTransferStatus.NotConnected:
                    case FileTransferStatus.NoDestinationWithResource:
                    case FileTransferStatus.FileNotFound:
                    case FileTransferStatus.StreamNotFound:
                    case FileTransferStatus.FolderNotFound:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public double Progress
        {
            get => _progress;
            internal set
            {
                _progress = value;
                _hasProgressChanged.OnNext(value);
            }
        }

        /// <summary>
        /// AsObservable hides the subject, so outside code can subscribe but cannot push values.
        /// </summary>
        public IObservable<double> HasProgressChanged => _hasProgressChanged.AsObservable();

        public IObservable<FileTransferStatus> HasStatusChanged => _hasStatusChanged.AsObservable();
    }
}
