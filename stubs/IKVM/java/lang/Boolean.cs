// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.lang
{
    public sealed class Boolean
    {
        public static readonly Boolean TRUE = new Boolean(true);
        public static readonly Boolean FALSE = new Boolean(false);

        private readonly bool _value;

        private Boolean(bool value) => _value = value;

        public static Boolean valueOf(bool value) => value ? TRUE : FALSE;

        public bool booleanValue() => _value;

        public override string ToString() => _value ? "true" : "false";
    }
}
