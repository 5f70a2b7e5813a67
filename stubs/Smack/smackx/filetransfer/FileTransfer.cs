// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
namespace org.jivesoftware.smackx.filetransfer
{
    /// <summary>
    /// Fail wraps a .NET exception in a java.lang.Exception for getException, which gives null
    /// before a failure; the status is volatile so other threads see changes.
    /// </summary>
    public abstract class FileTransfer
    {
        private volatile Status _status = Status.initial;
        private java.lang.Exception _exception;

        internal long FileSize { get; set; }

        internal long Transferred { get; set; }

        public Status getStatus() => _status;

        /// <summary>The part transferred, from 0 to 1.</summary>
        public double getProgress() => FileSize <= 0 ? 0 : (double)Transferred / FileSize;

        public bool isDone() => _status == Status.complete || _status == Status.error || _status == Status.cancelled || _status == Status.refused;

        public java.lang.Exception getException() => _exception;

        internal void SetStatus(Status status) => _status = status;

        internal void Fail(System.Exception exception)
        {
            _exception = exception as java.lang.Exception ?? new java.lang.Exception(exception.Message, exception);
            _status = Status.error;
        }

        public sealed class Status : java.lang.Enum
        {
            public static readonly Status initial = new();
            public static readonly Status negotiating_transfer = new();
            public static readonly Status refused = new();
            public static readonly Status negotiating_stream = new();
            public static readonly Status negotiated = new();
            public static readonly Status in_progress = new();
            public static readonly Status complete = new();
            public static readonly Status error = new();
            public static readonly Status cancelled = new();

            private Status()
            {
            }
        }
    }
}
