// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.lang
{
    public sealed class Integer : Number
    {
        private readonly int _value;

        public Integer(int value) => _value = value;

        public static Integer valueOf(int value) => new Integer(value);

        public static Integer valueOf(string value) => new Integer(int.Parse(value));

        public override int intValue() => _value;

        public override bool Equals(object obj) => obj is Integer other && other._value == _value;

        public override int GetHashCode() => _value;

        public override string ToString() => _value.ToString();
    }
}
