// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.io
{
    public class File
    {
        private readonly string _path;

        public File(string path) => _path = path;

        public string getPath() => _path;
    }
}
