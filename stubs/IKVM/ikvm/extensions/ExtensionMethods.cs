// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
// IKVM's extension methods that give every .NET object the java.lang.Object members.
using java.lang;

namespace ikvm.extensions
{
    public static class ExtensionMethods
    {
        public static string toString(this object value) => value.ToString();

        public static Class getClass(this object value) => new(value.GetType());
    }
}
