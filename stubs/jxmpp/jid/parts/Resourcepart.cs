// Replacement for jxmpp 1.0 (XMPP addresses, IKVM-converted Java): only the members the callers use.
namespace org.jxmpp.jid.parts
{
    public sealed class Resourcepart
    {
        public static readonly Resourcepart EMPTY = new(string.Empty);

        private readonly string _value;

        private Resourcepart(string value) => _value = value;

        /// <summary>
        /// Unlike jxmpp, this applies no resourceprep or length check.
        /// </summary>
        public static Resourcepart from(string resource) =>
            string.IsNullOrEmpty(resource) ? throw new System.ArgumentException("The resourcepart must not be empty") : new Resourcepart(resource);

        public string toString() => _value;

        public override string ToString() => _value;
    }
}
