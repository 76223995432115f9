/*
 * Small helpers: dispose any object that may implement IDisposable, and convert between byte
 * arrays and hexadecimal text in both directions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace QUANOVAN.Soldario.Util {
    /// <summary>
    /// Общие функции
    /// </summary>
    public static class CommonUtils {
        /// <summary>
        /// Objects that are null or do not implement IDisposable are silently ignored.
        /// </summary>
        public static void Dispose(object obj) {
            var disposable = obj as IDisposable;
            disposable?.Dispose();
        }

        /// <summary>
        /// Convert byte array to Base16 (HEX) format
        /// </summary>
        /// <param name="arr">Byte array</param>
        /// <returns>Base16 format string</returns>
        public static string ToBase16String(byte[] arr, bool withSpaces = false) {
            // Null and empty input both give null, not an empty string; otherwise {0x0A, 0xFF}
            // gives "0AFF", or "0A FF" with spaces.
            if (arr == null || arr.Length == 0) {
                return null;
            }

            var sb = new StringBuilder(arr.Length);
            for (var i = 0; i < arr.Length; i++) {
                if ((i != 0) && withSpaces) {
                    sb.Append(' ');
                }

                sb.Append(arr[i].ToString("X2"));
            }

            return sb.ToString();
        }

        public static string ToBase16StringSplitted(byte[] arr) {
            // Bytes are joined with dashes, e.g. "0A-FF".
            return arr == null ? null : BitConverter.ToString(arr);
        }

        public static byte[] Base16StringToBytes(string value) {
            if (value == null || value.Length < 2) {
                return null;
            }

            var arr = new List<byte>(256);
            // Reads contiguous two-character pairs with no separators, so the spaced form is not
            // accepted; a trailing odd character is dropped, so "0AF" gives {0x0A}, and a non-hex
            // pair throws.
            for (var i = 0; i <= value.Length - 2; i += 2) {
                var b = byte.Parse(value.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                arr.Add(b);
            }

            return arr.ToArray();
        }

        public static byte Base16StringToByte(string value) {
            if (string.IsNullOrEmpty(value)) {
                return 0;
            }

            return byte.Parse(value, System.Globalization.NumberStyles.HexNumber);
        }
    }
}
