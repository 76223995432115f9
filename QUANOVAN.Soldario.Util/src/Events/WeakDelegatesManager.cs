/*
 * Holds delegates of any signature, each wrapped in a DelegateReference created with false, and
 * calls those whose Target is still non-null, passing the Raise arguments through DynamicInvoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUANOVAN.Soldario.Util.Events
{
    public class WeakDelegatesManager
    {
        private readonly List<DelegateReference> _listeners = new List<DelegateReference>();
        public void AddListener(Delegate listener)
        {
            _listeners.Add(new DelegateReference(listener, false));
        }

        public void RemoveListener(Delegate listener)
        {
            _listeners.RemoveAll(reference =>
            {
                Delegate action = reference.Target;

                return listener.Equals(action) || action == null;
            });
        }

        public void Raise(params object[] args)
        {
            // Null entries are pruned on every Raise, and the copy below lets listeners change the
            // list while being called.
            _listeners.RemoveAll(listener => listener.Target == null);

            foreach (Delegate listener in _listeners.ToList().Select(listener => listener.Target).Where(listener => listener != null))
            {
                listener.DynamicInvoke(args);
            }
        }
    }
}
