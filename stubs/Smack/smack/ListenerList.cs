// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// The listeners of one kind; each is called with its own try, so that one failing listener does not stop the others.
using System;
using System.Collections.Generic;

namespace org.jivesoftware.smack
{
    internal sealed class ListenerList<T>
    {
        private readonly List<T> _listeners = new();

        public bool Add(T listener)
        {
            lock (_listeners)
            {
                if (_listeners.Contains(listener))
                {
                    return false;
                }

                _listeners.Add(listener);
                return true;
            }
        }

        public bool Remove(T listener)
        {
            lock (_listeners)
            {
                return _listeners.Remove(listener);
            }
        }

        public void Notify(Action<T> call)
        {
            T[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.ToArray();
            }

            foreach (var listener in listeners)
            {
                try
                {
                    call(listener);
                }
                catch (Exception)
                {
                    // a listener's own failure is its own business
                }
            }
        }
    }
}
