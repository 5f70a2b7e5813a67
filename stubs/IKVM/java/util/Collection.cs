// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.util
{
    public interface Collection
    {
        int size();

        bool isEmpty();

        Iterator iterator();

        bool add(object element);
    }
}
