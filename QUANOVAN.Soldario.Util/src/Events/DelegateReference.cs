/*
 * Stores a delegate either as it is or split into its method, its delegate type and a weak
 * reference to its target, and builds a delegate again on each read of Target.
 */
using System;
using System.Reflection;

namespace QUANOVAN.Soldario.Util.Events
{
    /// <summary>
    /// Holds a delegate strongly, or only its target weakly so that the listener can be collected.
    /// </summary>
    public class DelegateReference : IDelegateReference
    {
        private readonly Delegate _delegate;
        private readonly WeakReference _weakReference;
        private readonly MethodInfo _method;
        private readonly Type _delegateType;

        public DelegateReference(Delegate @delegate, bool keepReferenceAlive)
        {
            if (@delegate == null) throw new ArgumentNullException("delegate");

            if (keepReferenceAlive)
            {
                _delegate = @delegate;
            }
            else
            {
                _weakReference = new WeakReference(@delegate.Target);
                _method = @delegate.Method;
                _delegateType = @delegate.GetType();
            }
        }

        public Delegate Target
        {
            get
            {
                if (_delegate != null) return _delegate;
                // A static method has no target that can be collected, so it is rebuilt with a
                // null target even in weak mode.
                if (_method.IsStatic) return Delegate.CreateDelegate(_delegateType, null, _method);
                object target = _weakReference.Target;
                // Null once the listener has been collected, so callers must check before
                // invoking; each read creates a new delegate instance.
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }
    }
}
