/*
 * Builds lookup sources from enum types: a DataTable with Id and Name columns, or lists of
 * key/title pairs. Titles come from an optional EnumTitleGetter callback and fall back to the
 * member name whenever the callback is absent or returns null. The CreateEnumTable overloads all
 * feed the four-argument version, and the CreateList and CreateListForAll helpers create a list
 * and fill it through AddToList or AddAllToList, which both end in AddItemToList.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace QUANOVAN.Soldario.Util
{
    public static class EnumFns
    {
        /// <summary>
        /// Создание таблицы значений enum-а
        /// </summary>
        /// <typeparam name="TEnumType">Тип enum-а</typeparam>
        /// <param name="idMin">Минимальное значение идентификатора</param>
        public static DataTable CreateEnumTable<TEnumType>(int idMin = -1) 
            where TEnumType : struct {
                // The Id column takes the enum's underlying type; no null row is added, so the
                // primary key is set.
                return CreateEnumTable<TEnumType>(Enum.GetUnderlyingType(typeof(TEnumType)), null, false, idMin);
        }
        
        public static DataTable CreateEnumTable<TEnumType>(EnumTitleGetter pGetter, int idMin = -1) 
            where TEnumType : struct {
                return CreateEnumTable<TEnumType>(Enum.GetUnderlyingType(typeof(TEnumType)), pGetter, false, idMin);
        }

        public static DataTable CreateEnumTable<TEnumType>(EnumTitleGetter pGetter, bool pWithNull, int idMin = -1) 
            where TEnumType : struct {
                return CreateEnumTable<TEnumType>(Enum.GetUnderlyingType(typeof(TEnumType)), pGetter, pWithNull, idMin);
        }

        public static DataTable CreateEnumTable<TEnumType>(Type pIdColumnType, EnumTitleGetter pGetter, bool pWithNull, int idMin = -1) 
            where TEnumType : struct {
            Type enumType = typeof(TEnumType);
            DataTable table = new DataTable();
            DataColumn columnId = table.Columns.Add("Id", pIdColumnType);
            table.Columns.Add("Name", typeof(string));

            // With pWithNull a row with a DBNull Id and a single-space name comes first, and the
            // primary key is skipped because a key column cannot hold DBNull.
            if (pWithNull) {
                table.Rows.Add(new object[] { DBNull.Value, " " });
            }
            else {
                table.PrimaryKey = new DataColumn[] { columnId };    
            }

            // Each value is unboxed to int, so the enum's underlying type must be int; idMin of -1
            // disables filtering, otherwise e.g. idMin 2 keeps only values 2 and up.
            foreach (int id in Enum.GetValues(enumType)) {
                if (idMin == -1 || id >= idMin) { 
                    string strName = null;

                    if (pGetter != null) {
                        Enum enumValue = (Enum)Enum.ToObject(enumType, id);
                        strName = pGetter(enumValue);
                    }

                    if (strName == null) {
                        strName = Enum.GetName(enumType, id);
                    }

                    table.Rows.Add(new object[] { id, strName });
                }
            }
            return table;
        }

        public static void AddItemToList<TEnum, TKey>(List<KeyValuePair<TKey, string>> list, TEnum value, EnumTitleGetter pGetter)
            where TEnum : struct
            where TKey : struct
        {
            object enumValue = value;
            // The key is the enum converted to TKey through Convert.ChangeType, e.g. to its
            // numeric value when TKey is int.
            TKey key = (TKey)Convert.ChangeType(value, typeof(TKey));
            string strName = null;
            if (pGetter != null) {
                strName = pGetter((Enum)enumValue);
            }

            if (strName == null) {
                strName = Enum.GetName(typeof(TEnum), value);
            }

            list.Add(new KeyValuePair<TKey, string>(key, strName));
        }

        public static void AddToList<TEnum, TKey>(List<KeyValuePair<TKey, string>> list, EnumTitleGetter pGetter, params TEnum[] values)
            where TEnum : struct
            where TKey : struct
        {
            if (values != null) {
                foreach (TEnum obj in values) {
                    AddItemToList(list, obj, pGetter);
                }
            }
        }

        public static void AddAllToList<TEnum, TKey>(
            List<KeyValuePair<TKey, string>> list,
            EnumTitleGetter pGetter,
            TEnum? valueMin = null)
            where TEnum : struct
            where TKey : struct
        {
            int ? minValue = null;
            if (valueMin != null) {
                // The minimum is compared as an int, so values numerically below it are skipped
                // regardless of declaration order; null keeps every value.
                minValue = Convert.ToInt32(valueMin.Value);
            }

            // Enum.GetValues returns values sorted by their unsigned binary value, not in
            // declaration order.
            foreach (object obj in Enum.GetValues(typeof(TEnum))) {

                if (minValue != null) {
                    int value = Convert.ToInt32(obj);
                    if (value < minValue) {
                        continue;
                    }
                }

                AddItemToList(list, (TEnum)obj, pGetter);
            }
        }

        public static List<KeyValuePair<TKey, string>> CreateList<TEnum, TKey>(EnumTitleGetter pGetter, params TEnum[] values)
            where TEnum : struct
            where TKey : struct
        {
            var l = new List<KeyValuePair<TKey, string>>();
            // Only the given values are added, in the order passed; a null array adds nothing.
            AddToList(l, pGetter, values);
            return l;
        }

        /// <summary>
        /// Keys here are the enum values themselves rather than a converted number.
        /// </summary>
        public static List<KeyValuePair<TEnum, string>> CreateList<TEnum>(EnumTitleGetter pGetter, params TEnum[] values)
            where TEnum : struct
        {
            var l = new List<KeyValuePair<TEnum, string>>();
            AddToList(l, pGetter, values);
            return l;
        }

        /// <summary>
        /// valueMin limits the list to members numerically at or above it; both parameters are
        /// optional.
        /// </summary>
        public static List<KeyValuePair<TKey, string>> CreateListForAll<TEnum, TKey>(EnumTitleGetter pGetter = null, TEnum? valueMin = null)
            where TEnum : struct
            where TKey : struct
        {
            var l = new List<KeyValuePair<TKey, string>>();
            AddAllToList(l, pGetter, valueMin);
            return l;
        }

        public static List<KeyValuePair<TEnum, string>> CreateListForAll<TEnum>(EnumTitleGetter pGetter = null, TEnum? valueMin = null)
            where TEnum : struct
        {
            var l = new List<KeyValuePair<TEnum, string>>();
            AddAllToList(l, pGetter, valueMin);
            return l;
        }

        /// <summary>
        /// Keys are int, so the enum must convert to int; with withNull a pair (-1, "") is inserted
        /// before the enum values.
        /// </summary>
        public static List<KeyValuePair<int, string>> CreateListForAll<TEnum>(bool withNull, EnumTitleGetter pGetter = null, TEnum? valueMin = null) 
            where TEnum : struct {
            var l = new List<KeyValuePair<int, string>>();
            if (withNull) {
                l.Add(new KeyValuePair<int, string>(-1, ""));
            }
            AddAllToList(l, pGetter, valueMin);
            return l;
        }
    }
}
