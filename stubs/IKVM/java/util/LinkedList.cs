// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
namespace java.util
{
    public class LinkedList : List
    {
        private readonly System.Collections.Generic.List<object> _elements = new();

        public int size() => _elements.Count;

        public bool isEmpty() => _elements.Count == 0;

        /// <summary>
        /// An index out of range throws .NET's ArgumentOutOfRangeException in this stub, where Java
        /// throws IndexOutOfBoundsException.
        /// </summary>
        public object get(int index) => _elements[index];

        public bool add(object element)
        {
            _elements.Add(element);
            return true;
        }

        public Iterator iterator() => new ListIterator(this);

        private sealed class ListIterator : Iterator
        {
            private readonly List _list;
            private int _next;

            public ListIterator(List list) => _list = list;

            public bool hasNext() => _next < _list.size();

            public object next() => _list.get(_next++);
        }
    }
}
