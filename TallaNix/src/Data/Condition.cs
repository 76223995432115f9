/*
 * Holds one condition: an operation type, a usage type, a numeric value, a disabled flag and an
 * optional tag id, and keeps the tag's kind matched to the operation. The TagId setter rejects or
 * retypes incoming tags by kind, and changing OperationType runs Coerce to clear a tag that no
 * longer fits. While the model is loading, the OperationType and TagId setters store raw values
 * with no checks, coercion or notification.
 */
using QUANOVAN.Soldario.TmsClient.HiLevel;

namespace TallaNix.Data
{
	public class Condition : ModelData
	{
		/// <summary>
		/// Clears a tag whose kind no longer fits the operation, for example a Ts tag after
		/// switching to TtLess, or any tag after switching to an operation that takes none.
		/// </summary>
		public void Coerce()
		{
			// Coerce TagId
			//
			if (!TagId.IsEmpty())
			{
				// Tt operations keep only TIT tags; every other operation keeps a TS tag only if
				// it is a Ts operation, so under an operation that uses neither, any tag is
				// cleared. Clearing goes through the TagId setter, not the field.
				if (UseTt())
				{
					if (TagId.TagType != TagType.TIT)
					{
						TagId = FullTagId.Null;
						return;
					}
				}
				else
				{
					if (!UseTs() || TagId.TagType != TagType.TS)
					{
						TagId = FullTagId.Null;
						return;
					}
				}
			}
		}

		// ----------------------------------------------------------------------
		#region Fields

		private ConditionOperationType _operationType;
		private bool _isDisabled;
		private FullTagId _tagId;

		#endregion

		// ----------------------------------------------------------------------
		#region Properties

		public ConditionOperationType OperationType
		{
			get
			{
				return _operationType;
			}
			set
			{
				if (AppInfrastructure.InModelLoading)
				{
					_operationType = value;
					return;
				}

				if (_operationType == value)
				{
					return;
				}
			
				_operationType = value;
				// Coerce runs before the change event so listeners already see any cleared tag.
				Coerce();
				NotifyPropertyChanged("OperationType");
			}
		}

		public ConditionUsageType UsageType { get; set; }
		
		public double Value { get; set; }
		
		public string ObjectName { get; internal set; }
		
		public bool IsDisabled
		{
			get
			{
				return _isDisabled;
			}
			set
			{
				if (_isDisabled == value)
				{
					return;
				}
				
				_isDisabled = value;
				NotifyPropertyChanged("IsDisabled");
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
					// Any-kind tags are ignored, and a tag of the wrong kind leaves the old one in
					// place. Undefined is typed from the operation: under TtLess it becomes TIT,
					// and under an operation using neither it becomes TS.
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
				FullTagId.TryParse(UseTt()
					? TagType.TIT
					: TagType.TS,
					value,
					out tagId);
				TagId = tagId;
			}
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Func

		public bool UseTs()
		{
			switch (_operationType)
			{
				case ConditionOperationType.TsEq0:
				case ConditionOperationType.TsEq1:
					return true;
			}

			return false;
		}

		public bool UseTt()
		{
			switch (_operationType)
			{
				case ConditionOperationType.TtLess:
				case ConditionOperationType.TtMore:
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
