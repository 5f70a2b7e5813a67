// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.io
{
    public class File
    {
        private readonly string _path;

        public File(string path) => _path = path;

        public string getPath() => _path;

        /// <summary>Creates the empty file if it does not exist yet; true when it was created.</summary>
        public bool createNewFile()
        {
            try
            {
                System.IO.File.Open(_path, System.IO.FileMode.CreateNew).Dispose();
                return true;
            }
            catch (System.IO.IOException) when (System.IO.File.Exists(_path))
            {
                return false;
            }
        }
    }
}
