using System;
using System.Collections.Generic;

namespace QUANOVAN.Soldario.Util {
    /// <summary>
    /// Mapping a value of an enumeration type to a different name.
    /// </summary>
    public class EnumTranslator {
        /// <summary>
        /// Lazily created on first access with no locking, so two threads reaching this at once can
        /// each create an instance.
        /// </summary>
        public static EnumTranslator Instance {
            get {
                if (msInstance == null) {
                    msInstance = new EnumTranslator();
                }

                return msInstance;
            }
        }

        /// <summary>
        /// Register a new name corresponding to an enumeration value.
        /// </summary>
        /// <param name="value">Enumeration value</param>
        /// <param name="name">Alternative name that corresponds to enumeration value</param>
        public void Register(Enum value, string name) {
            // Registrations are grouped per enum type, so equal numeric values of different enums
            // never collide.
            var t = value.GetType();
            // Get the list of values that corresponds to this enumeration type.
            if (!_types.TryGetValue(t, out Dictionary<Enum, string> d)) {
                d = new Dictionary<Enum, string>();
                _types.Add(t, d);
            }

            // The first name registered for a value wins; later registrations of the same value
            // are ignored.
            if (!d.ContainsKey(value)) {
                d.Add(value, name);
            }
        }

        /// <summary>
        /// Falls back to the declared field name when no name was registered; that returns null for
        /// a value with no declared field.
        /// </summary>
        public string GetName(Enum value) {
            var t = value.GetType();
            if (_types.TryGetValue(t, out Dictionary<Enum, string> d) && d.TryGetValue(value, out var r)) {
                return r;
            }

            return Enum.GetName(t, value);
        }

        /// <summary>
        /// Registered names match case-insensitively, but the fallback Enum.Parse is case-sensitive
        /// and throws on an unknown name.
        /// </summary>
        public object NameToValue(Type enumType, string name) {
            if (_types.TryGetValue(enumType, out Dictionary<Enum, string> d)) {
                foreach (var p in d) {
                    if (string.Equals(p.Value, name, StringComparison.OrdinalIgnoreCase)) {
                        return p.Key;
                    }
                }
            }

            return Enum.Parse(enumType, name);
        }

        /// <summary>
        /// Register the defined order of enumeration fields.
        /// </summary>
        /// <param name="enumType">The type of enumeration.</param>
        /// <param name="func">Callback to return array of enumeration values in defined order.</param>
        public void RegisterOrder(Type enumType, Func<Enum[]> func) {
            // Only the first order callback per type is kept.
            if (!_orderGetters.ContainsKey(enumType)) {
                _orderGetters.Add(enumType, func);
            }
        }

        /// <summary>
        /// Register the defined order of enumeration fields.
        /// </summary>
        /// <typeparam name="TEnum">Enumeration type.</typeparam>
        public void RegisterOrder<TEnum>(Func<Enum[]> func) where TEnum : struct {
            RegisterOrder(typeof(TEnum), func);
        }

        /// <summary>
        /// The callback runs on every call, so it may return a fresh array each time.
        /// </summary>
        public Array GetOrderedValues(Type enumType) {
            if (_orderGetters.TryGetValue(enumType, out Func<Enum[]> func)) {
                return func();
            }

            return Enum.GetValues(enumType);
        }

        /// <summary>
        /// Each element must unbox to TEnum, so the order callback has to return values of that
        /// exact enum type.
        /// </summary>
        public TEnum[] GetOrderedValues<TEnum>() where TEnum : struct {
            var values = GetOrderedValues(typeof(TEnum));
            var items = new TEnum[values.Length];
            for (var i = 0; i < values.Length; i++) {
                items[i] = (TEnum)values.GetValue(i);
            }

            return items;
        }

        public List<KeyValuePair<TEnum, string>> CreateList<TEnum>() where TEnum : struct {
            return EnumFns.CreateList(value => GetName(value), GetOrderedValues<TEnum>());
        }

        readonly Dictionary<Type, Dictionary<Enum, string>> _types = new Dictionary<Type, Dictionary<Enum, string>>();
        readonly Dictionary<Type, Func<Enum[]>> _orderGetters = new Dictionary<Type, Func<Enum[]>>();

        static EnumTranslator msInstance = null;
    }
}
