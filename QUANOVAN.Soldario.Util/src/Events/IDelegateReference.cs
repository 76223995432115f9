/*
 * Exposes a delegate through a single read-only Target property.
 */
using System;

namespace QUANOVAN.Soldario.Util.Events
{
    public interface IDelegateReference
    {
        Delegate Target { get; }
    }
}
