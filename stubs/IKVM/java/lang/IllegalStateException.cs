// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.lang
{
    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message = null) : base(message)
        {
        }
    }
}
