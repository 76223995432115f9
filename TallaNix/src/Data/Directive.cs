/*
 * Holds one directive: a type, an optional tag id, a text value, a delay and the tag's resolved
 * object name. The TagId setter accepts only tags of the kind the directive type uses. Changing
 * DirectiveType runs Coerce(true), which clears a mismatched tag and normalizes TextValue for the
 * new type. During model loading the DirectiveType, TextValue and TagId setters store raw values
 * untouched.
 */
using System.Globalization;
using QUANOVAN.Soldario.TmsClient.HiLevel;
using QUANOVAN.Soldario.Util.ComponentModel;
using QUANOVAN.Soldario.Util.Xml;

namespace TallaNix.Data
{
	public class Directive : ModelData
	{
		// ----------------------------------------------------------------------
		#region Fields

		public string ObjectName { get; internal set; }
		public int DelayInMs { get; set; }

		private DirectiveType _directiveType;
		private string _textValue;
		private FullTagId _tagId;

		#endregion

		// ----------------------------------------------------------------------
		#region Coerce

		public void Coerce(bool isMaximumRestrictions)
		{
			// Coerce TagId
			//
			if (!TagId.IsEmpty())
			{
				// Tt types keep only TIT tags and all other types keep only TS tags; clearing goes
				// through the TagId setter rather than the field.
				if (UseTt())
				{
					if (TagId.TagType != TagType.TIT)
					{
						TagId = FullTagId.Null;
					}
				}
				else
				{
					if (TagId.TagType != TagType.TS)
					{
						TagId = FullTagId.Null;
					}
				}
			}

			// Further must be maximum restrictions
			//
			if (!isMaximumRestrictions) return;

			// Coerce TextValue
			//
			_textValue = CoerceTextValue(_textValue, _directiveType);
		}

		/// <summary>
		/// Types that take no value get null. TtEq and TtAddFloat get the text re-rendered as a
		/// double in invariant culture, so the decimal separator is a dot in any locale, with 0.0
		/// passed as the parse default. TtAddInt is re-rendered as an integer with 0 as the
		/// default. Any other type keeps the text as is.
		/// </summary>
		private static string CoerceTextValue(string text, DirectiveType directiveType)
		{
			switch (directiveType)
			{
				case DirectiveType.SwitchOn:
				case DirectiveType.SwitchOff:
				case DirectiveType.TsEq0:
				case DirectiveType.TsEq1:
				case DirectiveType.TtInc1:
				case DirectiveType.TtDec1:
					return null;

				case DirectiveType.TtEq:
				case DirectiveType.TtAddFloat:
					return EnsureDoubleString(text);

				case DirectiveType.TtAddInt:
					return EnsureIntegerString(text);

				default:
					return text;
			}
		}

		private static string EnsureDoubleString(string text)
		{
			return XmlFns.ToDouble(text, 0.0).ToString(CultureInfo.InvariantCulture);
		}

		private static string EnsureIntegerString(string text)
		{
			return XmlFns.ToInt(text, 0).ToString();
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Properties

		public DirectiveType DirectiveType
		{
			get
			{
				return _directiveType;
			}
			set
			{
				if (AppInfrastructure.InModelLoading)
				{
					_directiveType = value;
					return;
				}

				if (_directiveType == value)
				{
					return;
				}

				_directiveType = value;
				Coerce(true);
				NotifyPropertyChanged("DirectiveType");
				// TextValue is announced too because Coerce(true) may have rewritten it directly
				// in the field.
				NotifyPropertyChanged("TextValue");
			}
		}

		public string TextValue
		{
			get
			{
				return _textValue;
			}
			set
			{
				if (AppInfrastructure.InModelLoading)
				{
					_textValue = value;
					return;
				}

				// Equality is checked on the raw input, so under SwitchOn any non-null input is
				// coerced to null and still raises a TextValue change.
				if (value == _textValue)
				{
					return;
				}
			
				_textValue = CoerceTextValue(value, _directiveType);
				NotifyPropertyChanged("TextValue");
			}
		}

		public FullTagId TagId
		{
			get
			{
				return _tagId;
			}
			set
			{
				if (AppInfrastructure.InModelLoading)
				{
					_tagId = value;
					return;
				}

				if (FullTagId.Equals(_tagId, value))
				{
					return;
				}

				if (!value.IsEmpty())
				{
					switch (value.TagType)
					{
						case TagType.Any:
							return;
							
						case TagType.TIT:
							if (!UseTt())
							{
								return;
							}
							break;

						case TagType.TS:
							if (!UseTs())
							{
								return;
							}
							break;

						case TagType.Undefined:
							value.TagType = UseTt() 
								? TagType.TIT
								: TagType.TS;
							break;
					}
				}

				_tagId = value;
				UpdateTagInfo();
				Refresh();
			}
		}

		public string TagIdPresentation
		{
			get
			{
				return TagId.ToString();
			}
			set
			{
				if (AppInfrastructure.InModelLoading)
				{
					return;
				}

				FullTagId tagId;
				// The text is parsed as the kind the current type uses, and the result goes
				// through the TagId setter, so the same kind checks apply.
				FullTagId.TryParse(
					UseTt()
						? TagType.TIT
						: TagType.TS,
					value,
					out tagId
				);
				TagId = tagId;
			}
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Func

		public bool UseTs()
		{
			switch (_directiveType)
			{
				case DirectiveType.SwitchOn:
				case DirectiveType.SwitchOff:
				case DirectiveType.TsEq0:
				case DirectiveType.TsEq1:
					return true;
			}

			return false;
		}

		public bool UseTt()
		{
			switch (_directiveType)
			{
				case DirectiveType.TtInc1:
				case DirectiveType.TtDec1:
				case DirectiveType.TtEq:
				case DirectiveType.TtAddFloat:
				case DirectiveType.TtAddInt:
					return true;
			}

			return false;
		}

		public void UpdateTagInfo()
		{
			ObjectName = AppInfrastructure.Instance.TryGetTagName(_tagId);
		}

		#endregion
	}
}
