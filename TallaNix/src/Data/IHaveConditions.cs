/*
 * Lets ServerModel write the conditions of a schema and of a script alike.
 */
using System.ComponentModel;

namespace TallaNix.Data
{
	public interface IHaveConditions
	{
		BindingList<Condition> ConditionCollection { get; }
		Condition AddCondition();
		void RemoveCondition(Condition condition, bool isUserAction);
	}
}
