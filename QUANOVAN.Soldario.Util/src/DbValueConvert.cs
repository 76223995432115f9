using System;
using System.Globalization;

namespace QUANOVAN.Soldario.Util
{
    /// <summary>
    /// Функции работы с БД
    /// </summary>
    public static class DbValueConvert
    {
        public static int ToInt(object pValue) {
            return ToInt(pValue, 0);
        }

        public static int ToInt(object pValue, int pDefaultValue) {
            try {
                if (pValue == null || pValue == DBNull.Value) {
                    return pDefaultValue;
                }
                else {
                    // Convert.ToInt32 rounds fractional values to even, so 2.5 gives 2 and 2.6
                    // gives 3; text that is not a number or overflows falls to the default.
                    return Convert.ToInt32(pValue); 
                }
            }
            catch (Exception) {
                return pDefaultValue;
            }
        }

        public static double ToDouble(object pValue, double pDefaultValue) {
            try {
                if (pValue == null || pValue == DBNull.Value) {
                    return pDefaultValue;
                }
                else {
                    return ToDouble(pValue);
                }
            }
            catch (Exception) {
                return pDefaultValue;
            }
        }


        public static Nullable<double> ToNullableDouble(object pValue) {
            try {
                if (pValue == null || pValue == DBNull.Value) {
                    return null;
                }
                else {
                    return ToDouble(pValue);
                }
            }
            catch (Exception) {
                return null;
            }
        }

        //double.Parse использует floating-point-формат вместо формата БД(возвращается как decimal)
        //поэтому double ещё раз проходит через toString(s)
        public static double ToDouble(object pValue) {
            // A failure of the invariant-culture retry is not caught here and reaches the caller,
            // which the wrapping overloads turn into their default or null.
            try {
                return Double.Parse(pValue.ToString(), NumberStyles.Float, NumberFormatInfo.CurrentInfo);
            } catch (Exception) {
                //Если для текущего формат кодирования числа с плавающий точкой отличается -
                // например , для текущего формата разделитель ',' вместо '.' - используем 
                // или хардкодированные '.'
                return Double.Parse(pValue.ToString(), NumberStyles.Float, NumberFormatInfo.InvariantInfo);
            }
        }


        public static string ToString(object pValue) {
            return ToString(pValue, null);
        }

        public static string ToString(object pValue, string pDefaultValue) {
            try { 
                if (pValue == null || pValue == DBNull.Value) {
                    return pDefaultValue;
                }
                else {
                    // Convert.ToString formats numbers and dates with the current culture.
                    return Convert.ToString(pValue);
                }
            }
            catch (Exception) {
                return pDefaultValue;
            }
        }

        public static bool ToBool(object pValue) {
            return ToBool(pValue, false);
        }

        /// <summary>
        /// Преобразование значения db -> bool (db - t,f,true,false,^1,^0)
        /// </summary>
        /// <param name="pValue">Значение типа object</param>
        /// <returns>result</returns>
        public static bool ToBool(object pValue, bool pDefaultValue) {
            try {
                if (pValue == null || pValue == DBNull.Value) {
                    return pDefaultValue;
                }
                else {
                    // Only the first character of trimmed text counts: "true", "T" and "1" give
                    // true, while "false", "0" or "yes" give false; whitespace-only text gives the
                    // default.
                    if (pValue.GetType() == typeof(string)) {
                        string s = ((string)pValue).Trim();
                        if (s.Length == 0) {
                            return pDefaultValue;
                        } else {
                            return ((s.Length > 0) && s[0] == 't' || s[0] == 'T' || s[0] == '1');
                        }
                    }
                    else {
                        // Non-string values use Convert.ToBoolean, so a nonzero number gives true;
                        // types without a boolean conversion give the default.
                        return Convert.ToBoolean(pValue);
                    }
                }
            }
            catch (Exception) {
                return pDefaultValue;
            }
        }

        public static Nullable<DateTime> ToNullableDateTime(object pValue) {
            try {
                if (pValue == null || pValue == DBNull.Value) {
                    return null;
                }
                else {
                    // Strings are parsed with the current culture; unparsable text yields null.
                    return Convert.ToDateTime(pValue);
                }
            }
            catch (Exception) {
                return null;
            }
        }

        public static Nullable<TEnumType> ToNullableEnum<TEnumType>(object pValue) where TEnumType : struct {
            try {
                if (pValue == DBNull.Value || pValue == null) {
                    return null;
                }
                else {
                    // Enum.Parse accepts a member name (case-sensitively) or a numeric string, so
                    // an integer column value such as 3 maps to the member with value 3.
                    return (TEnumType?)Enum.Parse(typeof(TEnumType), pValue.ToString());     
                }
            }
            catch (Exception) {
                return null;
            }
        }

        public static TEnumType ToEnum<TEnumType>(object pValue) where TEnumType : struct {
            return ToEnum<TEnumType>(pValue, default(TEnumType));
        }

        public static TEnumType ToEnum<TEnumType>(object pValue, TEnumType pDefaultValue) where TEnumType : struct {
            try {
                if (pValue == DBNull.Value || pValue == null) {
                    return pDefaultValue;
                }
                else {
                    // Unknown names fall back to the default, which for the one-argument overload
                    // is default(TEnumType), the zero value.
                    return (TEnumType)Enum.Parse(typeof(TEnumType), pValue.ToString());     
                }
            }
            catch (Exception) {
                return pDefaultValue;
            }
        }

        public static object ToEnum(Type pEnumType, object pValue, object pDefaultValue) {
            try {
                if (pValue == DBNull.Value || pValue == null) {
                    return pDefaultValue;
                }
                else {
                    // Returns the parsed enum boxed as object, or pDefaultValue unchanged, which
                    // need not be of pEnumType.
                    return Enum.Parse(pEnumType, pValue.ToString());
                }
            }
            catch (Exception) {
                return pDefaultValue;
            }
        }
    }
}
