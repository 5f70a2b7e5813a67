// Replacement for jxmpp 1.0 (XMPP addresses, IKVM-converted Java): only the members the callers use.
// One class for every kind of address: what it may be turned into depends on the parts it has.
using System;
using org.jxmpp.jid.parts;

namespace org.jxmpp.jid.impl
{
    internal sealed class JidImpl : EntityBareJid, EntityFullJid, DomainBareJid
    {
        private readonly string _local;
        private readonly string _domain;
        private readonly string _resource;

        internal JidImpl(string local, string domain, string resource)
        {
            _local = local;
            _domain = domain;
            _resource = resource;
        }

        public BareJid asBareJid() => _resource is null ? this : new JidImpl(_local, _domain, null);

        public EntityBareJid asEntityBareJidIfPossible() => _local is null ? null : (EntityBareJid)asBareJid();

        public EntityFullJid asEntityFullJidIfPossible() => _local is null || _resource is null ? null : this;

        public bool hasResource() => _resource is not null;

        public Resourcepart getResourceOrEmpty() => _resource is null ? Resourcepart.EMPTY : Resourcepart.from(_resource);

        public Domainpart getDomain() => new(_domain);

        public string toString() => (_local is null ? string.Empty : _local + "@") + _domain + (_resource is null ? string.Empty : "/" + _resource);

        public override string ToString() => toString();

        public override bool Equals(object obj) => obj is JidImpl other && other.toString() == toString();

        public override int GetHashCode() => toString().GetHashCode();

        public int CompareTo(object obj) => string.CompareOrdinal(toString(), (obj as Jid)?.toString());
    }
}
