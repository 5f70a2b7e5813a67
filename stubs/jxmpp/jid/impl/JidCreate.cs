// Replacement for jxmpp 1.0 (XMPP addresses, IKVM-converted Java): only the members the callers use.
// Parses "localpart@domainpart/resourcepart": the resourcepart is all after the first '/', the localpart all before the
// first '@' of the rest. Localpart and domainpart compare in lower case; they must not hold the characters RFC 7622
// forbids there (space, " & ' / : < > @).
using System;

namespace org.jxmpp.jid.impl
{
    public static class JidCreate
    {
        private static readonly char[] Forbidden = { ' ', '"', '&', '\'', '/', ':', '<', '>', '@' };

        public static Jid from(string jid) => Parse(jid);

        public static BareJid bareFrom(string jid) => Parse(jid).asBareJid();

        public static BareJid bareFromOrNull(string jid)
        {
            try
            {
                return bareFrom(jid);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public static EntityBareJid entityBareFrom(string jid) =>
            bareFrom(jid).asEntityBareJidIfPossible() ?? throw new ArgumentException($"{jid} has no localpart");

        public static EntityFullJid fullFrom(string jid) =>
            Parse(jid).asEntityFullJidIfPossible() ?? throw new ArgumentException($"{jid} is no localpart@domainpart/resourcepart");

        public static DomainBareJid domainBareFrom(string domain) => (DomainBareJid)Parse(domain).asBareJid();

        private static JidImpl Parse(string jid)
        {
            if (string.IsNullOrWhiteSpace(jid))
            {
                throw new ArgumentException("A JID must not be empty");
            }

            var slash = jid.IndexOf('/');
            var bare = slash < 0 ? jid : jid[..slash];
            var resource = slash < 0 ? null : jid[(slash + 1)..];
            var at = bare.IndexOf('@');
            var local = at < 0 ? null : bare[..at];
            var domain = bare[(at + 1)..];
            if (domain.Length == 0 || local?.Length == 0 || resource?.Length == 0 || domain.IndexOfAny(Forbidden) >= 0 || local?.IndexOfAny(Forbidden) >= 0)
            {
                throw new ArgumentException($"{jid} is no valid JID");
            }

            return new JidImpl(local?.ToLowerInvariant(), domain.ToLowerInvariant(), resource);
        }
    }
}
