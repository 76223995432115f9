/*
 * Shared static helpers. They pack and unpack tag Ids, split a trailing number out of text for
 * incrementing, and compare byte arrays. Others cache PropertyChanged arguments, hand out runtime
 * ids, swap the dollar sign in XML names, and wrap stream reading and console output. ToTagId,
 * FormatTagId and Parse share one bit layout, with the channel in bits 24-31, the RTU in 16-23 and
 * the point in 0-15, and the Max constants double as masks.
 */
namespace TallaNix
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using QUANOVAN.Soldario.Util;
	using QUANOVAN.Soldario.Util.Xml;


	public static class Utils
	{
		// Допустимый диапазон 0..65535, зарезервировано 0 - неназначенный или несуществующий.
		public const int PointNumMax = 0xFFFF;
		// Допустимый диапазон 0..255, зарезервировано 0 - неназначенный или несуществующий.
		public const int ChannelNumMax = 0xFF;
		// Допустимый диапазон 0..255, зарезервировано 0 - неназначенный или несуществующий.
		public const int RtuNumMax = 0xFF;

		/// <summary>
		/// Process-wide counter starting at 0, so the first GetNextId returns 1; values are not
		/// kept between runs.
		/// </summary>
		static int _runtimeId = 0;

		public static int GetNextId()
		{
			return ++_runtimeId;
		}

		public static bool Equals(byte[] arr1, byte[] arr2)
		{
			// A null array counts as length 0, so null and an empty array compare equal; otherwise
			// elements are compared one by one.
			var c1 = (arr1 == null ? 0 : arr1.Length);
			var c2 = (arr2 == null ? 0 : arr2.Length);
			if (c1 != c2) return false;
			for (var i = 0; i < c1; i++)
				if (arr1[i] != arr2[i]) return false;
			return true;
		}

		public static void ConsoleWriteLine(string text, bool forceOut = true)
		{
			ConsoleFns.WriteLineWithTime(text, forceOut);
		}

		public static void ConsoleWriteLine2(string text, bool forceOut = true)
		{
			ConsoleFns.WriteLineWithTime2(text, forceOut);
		}

		// Структура событий PropertyChanged одинакова для всех объектов. Сознательно создан дубликат ожидаемо освобождаемой памяти.
		static PropertyChangedEventArgs _valueChangedEventArgs = null;
		public static PropertyChangedEventArgs ValueChangedEventArgs
		{
			// Created on first read and then reused by every caller; the name must match the
			// property name that listeners check.
			get { return _valueChangedEventArgs ?? (_valueChangedEventArgs = new PropertyChangedEventArgs("Value")); }
		}

		static PropertyChangedEventArgs _isModifiedChangedEventArgs = null;
		public static PropertyChangedEventArgs IsModifiedChangedEventArgs
		{
			get { return _isModifiedChangedEventArgs ?? (_isModifiedChangedEventArgs = new PropertyChangedEventArgs("IsModified")); }
		}

		static PropertyChangedEventArgs _alarmCountChangedEventArgs = null;
		public static PropertyChangedEventArgs AlarmCountChangedEventArgs
		{
			get { return _alarmCountChangedEventArgs ?? (_alarmCountChangedEventArgs = new PropertyChangedEventArgs("AlarmCount")); }
		}

		public static bool TryGetIncrementFormat(object value, out int startNum, out string preStr, out string postStr)
		{
			startNum = 0;
			preStr = null;
			postStr = null;
			// Non-string values are converted whole with Convert, leaving preStr and postStr null;
			// strings go to the parsing overload.
			if (value == null) return false;
			if (value is string) return TryGetIncrementFormat(value as string, out startNum, out preStr, out postStr);
			startNum = Convert.ToInt32(value);
			return true;
		}

		public static bool TryGetIncrementFormat(string valueStr, out int startNum, out string preStr, out string postStr)
		{
			startNum = 0;
			preStr = null;
			postStr = null;
			if (string.IsNullOrEmpty(valueStr)) return false;
			// Определяем группу цифр с конца, остальное без преобразований.
			var numEnd = -1;
			var numCount = 0;
			// Scans from the end, skipping trailing non-digits up to the first digit, then counts
			// digits until the next non-digit. For "Pump12a" this gives numEnd 5 and numCount 2,
			// so preStr is "Pump", startNum 12 and postStr "a".
			for (var i = valueStr.Length - 1; i >= 0; i--)
			{
				if (Char.IsNumber(valueStr[i]))
				{
					if (numEnd == -1) numEnd = i;
					numCount++;
				}
				else
				{
					if (numEnd != -1) break;
				}
			}
			// Text with no digits returns false; a digit run too large for int makes Int32.Parse
			// throw OverflowException.
			if (numCount == 0) return false;
			var numStart = numEnd - numCount + 1;
			preStr = valueStr.Substring(0, numStart);
			startNum = Int32.Parse(valueStr.Substring(numStart, numCount));
			postStr = valueStr.Substring(numEnd + 1);
			return true;
		}

		public static bool TryGetIncrementFormat(object value, out decimal startNum, out string preStr, out string postStr)
		{
			startNum = 0;
			preStr = null;
			postStr = null;
			if (value == null) return false;
			if (value is string) return TryGetIncrementFormat(value as string, out startNum, out preStr, out postStr);
			startNum = Convert.ToDecimal(value);
			return true;
		}

		public static bool TryGetIncrementFormat(string valueStr, out decimal startNum, out string preStr, out string postStr)
		{
			startNum = 0;
			preStr = null;
			postStr = null;
			if (string.IsNullOrEmpty(valueStr)) return false;
			// Определяем группу цифр с конца, остальное без преобразований.
			var numEnd = -1;
			var numCount = 0;
			// Same right-to-left scan, but once a digit is found it also absorbs dots, commas and
			// whitespace, so a separator in front of the digits joins the number part. For "Val
			// 1,5 kg", numEnd is 6 and numCount 4, so preStr is "Val", " 1,5" goes to
			// ParseDecimalEx and postStr is " kg".
			for (var i = valueStr.Length - 1; i >= 0; i--)
			{
				var ch = valueStr[i];
				if (numEnd == -1)
				{
					if (Char.IsNumber(ch))
					{
						numEnd = i;
						numCount++;
					}
				}
				else
				{
					if (Char.IsNumber(ch) || ch == '.' || ch == ',' || ch == ' ' || Char.IsWhiteSpace(ch))
					{
						numCount++;
					}
					else
					{
						break;
					}
				}
			}
			if (numCount == 0) return false;
			var numStart = numEnd - numCount + 1;
			preStr = valueStr.Substring(0, numStart);
			startNum = XmlFns.ParseDecimalEx(valueStr.Substring(numStart, numCount));
			postStr = valueStr.Substring(numEnd + 1);
			return true;
		}

		public static string RemoveNonDigits(string text)
		{
			if (text == null) return null;
			// Returns the same instance when every character is a digit, and builds a new string
			// only when something was removed.
			var res = text.Where(Char.IsNumber).ToList();
			if (res.Count != text.Length) return new string(res.ToArray());
			return text;
		}

		public static byte[] ReadAllBytes(this BinaryReader reader)
		{
			using (var ms = new MemoryStream())
			{
				var buffer = new byte[4096];
				int read;
				// Copies from the reader's current position in 4096-byte chunks until Read returns
				// 0.
				while ((read = reader.Read(buffer, 0, buffer.Length)) != 0)
				{
					ms.Write(buffer, 0, read);
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// The two methods are not exact inverses: a name that already contains .24 comes back from
		/// FromXmlName with $ in its place.
		/// </summary>
		public static string FromXmlName(string xmlName)
		{
			return xmlName.Replace(".24", "$");
		}

		public static string ToXmlName(string name)
		{
			return name.Replace("$", ".24");
		}

		public static string ReadAttributeToXmlName(XmlNode xmlNode, string attributeName, string defaultValue)
		{
			if (xmlNode == null) return defaultValue;
			if (xmlNode.Attributes == null) return defaultValue;
			var attr = xmlNode.Attributes.GetNamedItem(attributeName);
			if (attr == null) return defaultValue;
			var val = attr.Value;
			// An empty value falls back to defaultValue, like a missing node or attribute;
			// otherwise the value passes through ToXmlName.
			if (!string.IsNullOrEmpty(val)) return ToXmlName(val);
			return defaultValue;
		}


		#region ...TagId...

		/// <summary>
		/// Получить Id тега из номера канала, RTU и точки
		/// </summary>
		/// <param name="channel">Номер канала</param>
		/// <param name="rtu">Номер RTU</param>
		/// <param name="point">Номер точки</param>
		/// <returns>Id тега</returns>
		public static uint ToTagId(int channel, int rtu, int point)
		{
			// Проверяем номер точки
			if (point > PointNumMax || point < 1) return 0;
			// Проверяем номер RTU
			if (rtu > RtuNumMax || rtu < 1) return 0;
			if (channel > ChannelNumMax || channel < 0) return 0; // База допускает и 0.
			// For channel 1, RTU 2 and point 3 this gives 16777216 + 131072 + 3 = 16908291
			// (0x01020003). Out-of-range input returns 0, which Parse rejects because its point
			// and RTU are 0.
			return (uint)((channel << 24) + (rtu << 16) + point);
		}

		public static uint ToTagId(string text)
		{
			// Expects "channel:rtu:point", such as "1:2:3". A part count other than three returns
			// 0, while a non-numeric part makes Convert.ToInt32 throw.
			var items = text.Trim().Split(new [] { ':' });
			if (!items.Length.Equals(3)) return 0;
			return ToTagId(Convert.ToInt32(items[0]), Convert.ToInt32(items[1]), Convert.ToInt32(items[2]));
		}

		public static string FormatTagId(uint tagId)
		{
			int rtu, point, channel;
			// The result of Parse is ignored, so an Id with point or RTU 0 still formats, and 0
			// gives "0:0:0".
			Parse(tagId, out channel, out rtu, out point);
			return string.Format("{0}:{1}:{2}", channel, rtu, point);
		}

		/// <summary>
		/// Выделить из TagId номер канала, RTU и точки
		/// </summary>
		/// <param name="tagId">Id тега (32 бита)</param>
		/// <param name="channelNum">OUT: Номер канала</param>
		/// <param name="rtuNum">OUT: Номер RTU</param>
		/// <param name="pointNum">OUT: Номер точки</param>
		/// <returns>false, если ошибка</returns>
		public static bool Parse(uint tagId, out int channelNum, out int rtuNum, out int pointNum)
		{
			// Байты 0-1 - Номер точки
			var point = (int)tagId & PointNumMax;
			// Байт 2 - Номер RTU
			var rtu = ((int)tagId >> 16) & RtuNumMax;
			// Байт 3 - Номер канала
			var channel = ((int)tagId >> 24) & ChannelNumMax;
			// Разобрали
			pointNum = point;
			rtuNum = rtu;
			channelNum = channel;
			// Проверяем корректность значений
			if (point == 0 || rtu == 0) return false;
			// Point and RTU are nonzero here; the channel is never checked, so channel 0 decodes
			// as valid.
			return true;
		}

		#endregion ...TagId...
	}
}
