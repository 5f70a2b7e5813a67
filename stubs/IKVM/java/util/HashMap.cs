// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.util
{
    public class HashMap : Map
    {
        private readonly System.Collections.Generic.Dictionary<object, object> _entries = new();

        public object put(object key, object value)
        {
            _entries.TryGetValue(key, out var previous);
            _entries[key] = value;
            return previous;
        }

        public Collection values()
        {
            var values = new LinkedList();
            foreach (var value in _entries.Values)
            {
                values.add(value);
            }

            return values;
        }
    }
}
