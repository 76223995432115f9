/*
 * Holds one schema: a display name, a TS-only tag id, a list of conditions, a script collection,
 * delays, log importance levels and an observable value. The add and remove methods change the
 * collections. For user actions they also set IsModified, which raises a change event and marks
 * the whole application modified. GetComparer supplies the comparer used when the schema list is
 * sorted. While the model is loading, the IsModified and TagId setters skip checks and events.
 */
using System.Collections.Generic;
using System.ComponentModel;
using QUANOVAN.Soldario.TmsClient.HiLevel;
using QUANOVAN.Soldario.Util.ComponentModel;

namespace TallaNix.Data
{
	public class Schema : ModelData, IHaveConditions
	{
		// ----------------------------------------------------------------------
		#region Construction

		internal static IComparer<Schema> GetComparer(PropertyDescriptor pProp, ListSortDirection pDirection)
		{
			// SchemaCollection.ApplySortCore sorts its items with this comparer after reversing
			// them.
			return new PropComparer<Schema>(pProp, pDirection);
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Coerce

		public void Coerce()
		{
			// Coerce TagId
			//
			if (!TagId.IsEmpty())
			{
				// Only TS tags are valid for a schema, so any other kind is cleared through the
				// TagId setter.
				if (TagId.TagType != TagType.TS)
				{
					TagId = FullTagId.Null;
				}
			}
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Fields

		private readonly BindingList<Condition> _conditionCollection = new BindingList<Condition>();
		private readonly ScriptCollection _scriptCollection = new ScriptCollection();
		private bool _isDisabled;
		private bool _isModified;
		private FullTagId _tagId;
	
		#endregion

		// ----------------------------------------------------------------------
		#region Properties

		public string DisplayName { get; set; }

		public BindingList<Condition> ConditionCollection
		{
			get { return _conditionCollection; }
		}

		public ScriptCollection ScriptCollection
		{
			get { return _scriptCollection; }
		}

		public int DelayInMsForObservable { get; set; }
		
		public int DelayInMsForConditions { get; set; }
		
		public LogImportance LogImportanceForSuccess { get; set; }
		
		public LogImportance LogImportanceForError { get; set; }
		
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

		public bool IsModified
		{
			get
			{
				return _isModified;
			}
			set
			{
				if (AppInfrastructure.InModelLoading)
				{
					_isModified = value;
					return;
				}

				if (_isModified == value)
				{
					return;
				}

				_isModified = value;
				NotifyPropertyChanged(Utils.IsModifiedChangedEventArgs);

				// Only a change to true reaches the application; resetting to false leaves the
				// application-level flag as it is.
				if (_isModified)
				{
					AppInfrastructure.Instance.SetModified();
				}
			}
		}

		public string ObjectName { get; internal set; }

		public int ObservableValue { get; set; }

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
					// Only TS tags are stored, and Undefined is retyped to TS. Any, TIT or any
					// other kind is ignored, keeping the old tag.
					switch (value.TagType)
					{
						case TagType.Any:
							return;

						case TagType.TS:
							break;

						case TagType.TIT:
							return;

						case TagType.Undefined:
							value.TagType = TagType.TS;
							break;

						default:
							return;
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
				// Text is always parsed as a TS tag, and the result then passes the TagId setter's
				// checks.
				FullTagId.TryParse(TagType.TS, value, out tagId);
				TagId = tagId;
			}
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Func

		public void UpdateTagInfo()
		{
			ObjectName = AppInfrastructure.Instance.TryGetTagName(_tagId);
		}

		/// <summary>
		/// Callers pass isUserAction false to add without marking the schema modified; AddCondition
		/// passes true.
		/// </summary>
		public void AddConditionCore(Condition condition, bool isUserAction)
		{
			_conditionCollection.Add(condition);

			if (!isUserAction)
			{
				return;
			}

			IsModified = true;
		}

		public Condition AddCondition()
		{
			var result = new Condition();
			AddConditionCore(result, true);
			return result;
		}
		
		public void RemoveCondition(Condition condition, bool isUserAction)
		{
			// For user actions IsModified is set whether or not the condition was in the list.
			_conditionCollection.Remove(condition);

			if (!isUserAction)
			{
				return;
			}

			IsModified = true;
		}

		// ----------------------------------------------------------------------
		public void AddScriptCore(Script script, bool isUserAction)
		{
			_scriptCollection.Add(script);

			if (!isUserAction)
			{
				return;
			}

			IsModified = true;
		}

		/// <summary>
		/// Creates a script with default settings and adds it as a user action, so the schema
		/// becomes modified.
		/// </summary>
		public Script AddScript()
		{
			var result = new Script();
			AddScriptCore(result, true);
			return result;
		}
		
		public void RemoveScript(Script script, bool isUserAction)
		{
			_scriptCollection.Remove(script);

			if (!isUserAction)
			{
				return;
			}

			IsModified = true;
		}

		#endregion
	}
}
