// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
// A .NET type seen from Java is named with the prefix "cli." (IKVM's rule); Java library types keep their own names.
using System.Linq;

namespace java.lang
{
    public sealed class Class
    {
        private static readonly string[] JavaNamespaces = { "java.", "javax.", "org.jivesoftware.", "org.jxmpp." };

        private readonly System.Type _type;

        internal Class(System.Type type) => _type = type;

        public string getCanonicalName()
        {
            var name = _type.FullName!.Replace('+', '.');
            return JavaNamespaces.Any(name.StartsWith) ? name : "cli." + name;
        }
    }
}
