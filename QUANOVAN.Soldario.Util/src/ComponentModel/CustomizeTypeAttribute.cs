/*
 * Attribute listing included and excluded property names; at most one per property, and not
 * inherited.
 */
using System;

namespace QUANOVAN.Soldario.Util.ComponentModel
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class CustomizeTypeAttribute : Attribute
    {
        public string[] IncludedProperties;
        public string[] ExcludedProperties;
    }
}
