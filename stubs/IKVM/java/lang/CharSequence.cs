// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
// As in IKVM, the Java interface CharSequence is a type that a string converts to implicitly.
namespace java.lang
{
    public sealed class CharSequence
    {
        private readonly string _value;

        private CharSequence(string value) => _value = value;

        public static implicit operator CharSequence(string value) => value is null ? null : new CharSequence(value);

        public string toString() => _value;

        public override string ToString() => _value;
    }
}
