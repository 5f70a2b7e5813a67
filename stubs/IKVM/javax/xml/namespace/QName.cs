// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace javax.xml.@namespace
{
    public class QName
    {
        private readonly string _namespaceUri;
        private readonly string _localPart;

        public QName(string namespaceUri, string localPart)
        {
            _namespaceUri = namespaceUri;
            _localPart = localPart;
        }

        public override string ToString() => $"{{{_namespaceUri}}}{_localPart}";
    }
}
