/*
 * Keeps a list of two-argument listeners and calls each of them when Raise runs. Every listener is
 * wrapped in a DelegateReference built with the flag given to the constructor, and only entries
 * whose Target is still non-null are invoked; when the flag is false, Raise first drops the null
 * entries from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUANOVAN.Soldario.Util.Events
{
    public class EventManager<T1, T2>
    {
        private readonly bool _keepReferenceAlive;
        private readonly List<DelegateReference> _listeners = new List<DelegateReference>();

        public EventManager(bool keepReferenceAlive)
        {
            _keepReferenceAlive = keepReferenceAlive;
        }

        public void AddListener(Action<T1, T2> listener)
        {
            AddListenerCore(listener);
        }

        private void AddListenerCore(Delegate listener)
        {
            // Adding the same delegate twice makes two entries, so it is then called twice per
            // Raise.
            _listeners.Add(new DelegateReference(listener, _keepReferenceAlive));
        }

        public void RemoveListener(Action<T1, T2> listener)
        {
            RemoveListenerCore(listener);
        }

        private void RemoveListenerCore(Delegate listener)
        {
            // Removes every entry equal to listener, so duplicates go together, and drops entries
            // whose Target is null in the same pass.
            _listeners.RemoveAll(reference =>
                {
                    Delegate action = reference.Target;
                    return listener.Equals(action) || action == null;
                });
        }

        public void Raise(T1 arg1, T2 arg2)
        {
            RaiseCore(arg1, arg2);
        }

        private void RaiseCore(params object[] args)
        {
            if(!_keepReferenceAlive)
            {
                _listeners.RemoveAll(listener => listener.Target == null);
            }

            // The list is copied first, so a listener that adds or removes listeners while being
            // called does not break the enumeration; such changes take effect on the next Raise.
            foreach (Delegate listener in _listeners.ToList()
                                                    .Select(listener => listener.Target)
                                                    .Where(listener => listener != null))
            {
                listener.DynamicInvoke(args);
            }
        }
    }
}
