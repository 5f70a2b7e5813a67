// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.lang
{
    public abstract class Number
    {
        public abstract int intValue();
    }
}
