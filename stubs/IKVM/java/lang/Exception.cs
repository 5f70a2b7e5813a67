// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.lang
{
    public class Exception : Throwable
    {
        public Exception(string message = null, System.Exception cause = null) : base(message, cause)
        {
        }
    }
}
