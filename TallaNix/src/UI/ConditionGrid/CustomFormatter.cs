/*
 * Formats tag id strings for grid display: a string that parses as a TIT-type FullTagId becomes
 * its three parts joined by spaces.
 */
using System;
using QUANOVAN.Soldario.TmsClient.HiLevel;

namespace TallaNix.UI.ConditionGrid
{
	internal class CustomFormatter : IFormatProvider, ICustomFormatter
	{
		#region Implementation of IFormatProvider

		public object GetFormat(Type type)
		{
			return this;
		}

		#endregion

		#region Implementation of ICustomFormatter

		public string Format(string format, object arg, IFormatProvider formatProvider)
		{
			var str = arg as string;
			if (string.IsNullOrEmpty(str))
				return null;
			FullTagId fullTagId;
			// Null, empty, non-string or unparsable arguments yield null instead of text.
			if (!FullTagId.TryParse(TagType.TIT, str, out fullTagId, false))
				return null;
			return string.Format("{0} {1} {2}", fullTagId.Part1, fullTagId.Part2, fullTagId.Part3);
		}

		#endregion
	}
}
