// Replacement for jxmpp 1.0 (XMPP addresses, IKVM-converted Java): only the members the callers use.
// An address localpart@domainpart/resourcepart; the kinds below tell which parts it has.
using System;
using org.jxmpp.jid.parts;

namespace org.jxmpp.jid
{
    public interface Jid : IComparable
    {
        BareJid asBareJid();

        /// <summary>This address as localpart@domainpart/resourcepart, or null when it lacks a part.</summary>
        EntityFullJid asEntityFullJidIfPossible();

        bool hasResource();

        Resourcepart getResourceOrEmpty();

        string toString();
    }

    public interface BareJid : Jid
    {
        /// <summary>This address as localpart@domainpart, or null when it has no localpart.</summary>
        EntityBareJid asEntityBareJidIfPossible();
    }

    public interface EntityJid : Jid
    {
    }

    public interface EntityBareJid : EntityJid, BareJid
    {
    }

    public interface EntityFullJid : EntityJid
    {
    }

    public interface DomainBareJid : BareJid
    {
        Domainpart getDomain();
    }
}
