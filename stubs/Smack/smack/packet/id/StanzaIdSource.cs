// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System;
using System.Threading;

namespace org.jivesoftware.smack.packet.id
{
    public interface StanzaIdSource
    {
        string getNewStanzaId();
    }

    /// <summary>Ids made of a random prefix of its own and a counter.</summary>
    public class StandardStanzaIdSource : StanzaIdSource
    {
        internal static readonly StandardStanzaIdSource Default = new();

        private readonly string _prefix = Guid.NewGuid().ToString("N")[..8] + "-";
        private long _lastId;

        public string getNewStanzaId() => _prefix + Interlocked.Increment(ref _lastId);
    }
}
