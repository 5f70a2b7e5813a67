// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
using System;
using org.jxmpp.jid.parts;

namespace org.jivesoftware.smackx.muc
{
    /// <summary>How to enter a room: nickname, password, the history asked for, and how long to wait.</summary>
    public sealed class MucEnterConfiguration
    {
        private MucEnterConfiguration(Resourcepart nickname) => Nickname = nickname;

        internal Resourcepart Nickname { get; }

        internal string Password { get; private set; }

        internal DateTime? HistorySince { get; private set; }

        internal int? MaxStanzas { get; private set; }

        internal TimeSpan Timeout { get; private set; } = smack.XMPPConnection.ReplyTimeout;

        public sealed class Builder
        {
            private readonly MucEnterConfiguration _configuration;

            internal Builder(Resourcepart nickname, string password = null) =>
                _configuration = new MucEnterConfiguration(nickname) { Password = password };

            /// <param name="since">the time in milliseconds since 1970-01-01 UTC, as the UCI timestamps</param>
            public Builder requestHistorySince(long since) => Set(() => _configuration.HistorySince = DateTime.UnixEpoch.AddMilliseconds(since));

            public Builder requestMaxStanzasHistory(int maxStanzas) => Set(() => _configuration.MaxStanzas = maxStanzas);

            public Builder timeoutAfter(long milliseconds) => Set(() => _configuration.Timeout = TimeSpan.FromMilliseconds(milliseconds));

            public MucEnterConfiguration build() => _configuration;

            private Builder Set(Action set)
            {
                set();
                return this;
            }
        }
    }
}
