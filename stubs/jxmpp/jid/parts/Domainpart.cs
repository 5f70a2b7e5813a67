// Replacement for jxmpp 1.0 (XMPP addresses, IKVM-converted Java): only the members the callers use.
namespace org.jxmpp.jid.parts
{
    public sealed class Domainpart
    {
        private readonly string _value;

        /// <summary>
        /// No domainprep or length check here, unlike jxmpp.
        /// </summary>
        internal Domainpart(string value) => _value = value;

        public string toString() => _value;

        public override string ToString() => _value;
    }
}
