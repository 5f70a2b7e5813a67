// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
// As in IKVM, java.lang.Throwable derives from System.Exception; getMessage/getCause map to Message/InnerException.
namespace java.lang
{
    public class Throwable : System.Exception
    {
        public Throwable(string message = null, System.Exception cause = null) : base(message, cause)
        {
        }

        public string getMessage() => Message;

        public System.Exception getCause() => InnerException;
    }
}
