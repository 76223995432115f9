/*
 * Hands the condition grid the current item of the script grid as its host (null while that
 * controller is missing), without the extra column.
 */
using TallaNix.Data;

namespace TallaNix.UI.ConditionGrid
{
	/// <summary>
	/// Conditions of the current script.
	/// </summary>
	public class ScriptConditionsController : ControllerBase
	{
		protected override IHaveConditions GetConditionsHost()
		{
			return Infr.ScriptGridController == null ? null : Infr.ScriptGridController.CurrItem;
		}

		protected override bool UseExtraColumn()
		{
			return false;
		}
	}
}
