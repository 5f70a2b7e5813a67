// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.util.function
{
    public interface Predicate
    {
        bool test(object value);
    }
}
