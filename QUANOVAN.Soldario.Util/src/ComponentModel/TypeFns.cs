/*
 * Gets a type's display name from its DisplayNameAttribute, or its plain Name when it has none.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace QUANOVAN.Soldario.Util.ComponentModel
{
    public static class TypeFns
    {
        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode")]
        public static string GetDisplayName(Type type)
        {
            // Inheritance is off, so a derived type does not take its base type's attribute and
            // falls back to its own name.
            var attrs = type.GetCustomAttributes(typeof(DisplayNameAttribute), false);
            if (attrs.Length > 0)
            {
                return ((DisplayNameAttribute)attrs[0]).DisplayName;
            }
            return type.Name;
        }
    }
}
