/*
 * Keeps the conditions and directives of one script in binding lists and sends every add and
 * remove through OnChanged, so that edits made by the user mark the configuration modified while
 * loading does not.
 */
using System.ComponentModel;

namespace TallaNix.Data
{
	/// <summary>
	/// A named script of a schema: its own conditions and the directives it runs.
	/// </summary>
	public class Script : ModelData, IHaveConditions
	{
		// ----------------------------------------------------------------------
		#region Fields

		private readonly BindingList<Condition> _conditionCollection = new BindingList<Condition>();
		private readonly BindingList<Directive> _directiveCollection = new BindingList<Directive>();

		#endregion

		// ----------------------------------------------------------------------
		#region Properties

		public string DisplayName { get; set; }

		public BindingList<Condition> ConditionCollection
		{
			get { return _conditionCollection; }
		}

		public BindingList<Directive> DirectiveCollection
		{
			get { return _directiveCollection; }
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Func

		/// <summary>
		/// As in Schema, only user actions mark the configuration as modified.
		/// </summary>
		private static void OnChanged(bool isUserAction)
		{
			if (isUserAction)
			{
				AppInfrastructure.Instance.SetModified();
			}
		}

		/// <summary>
		/// The Core variants take isUserAction so the loader can add items without setting the
		/// modified state; AddCondition passes true.
		/// </summary>
		public void AddConditionCore(Condition condition, bool isUserAction)
		{
			_conditionCollection.Add(condition);
			OnChanged(isUserAction);
		}

		public Condition AddCondition()
		{
			var result = new Condition();
			AddConditionCore(result, true);
			return result;
		}

		/// <summary>
		/// Removing a condition that is not in the list leaves the list unchanged, yet a user
		/// action still marks the configuration modified.
		/// </summary>
		public void RemoveCondition(Condition condition, bool isUserAction)
		{
			_conditionCollection.Remove(condition);
			OnChanged(isUserAction);
		}

		public void AddDirectiveCore(Directive directive, bool isUserAction)
		{
			_directiveCollection.Add(directive);
			OnChanged(isUserAction);
		}

		/// <summary>
		/// Returns the new directive so the caller can edit it; this add always counts as a user
		/// action.
		/// </summary>
		public Directive AddDirective()
		{
			var result = new Directive();
			AddDirectiveCore(result, true);
			return result;
		}

		public void RemoveDirective(Directive directive, bool isUserAction)
		{
			_directiveCollection.Remove(directive);
			OnChanged(isUserAction);
		}

		#endregion
	}
}
