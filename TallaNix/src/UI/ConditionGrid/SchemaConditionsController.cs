using TallaNix.Data;

namespace TallaNix.UI.ConditionGrid
{
	/// <summary>
	/// Conditions of the current schema, with the usage-type column.
	/// </summary>
	public class SchemaConditionsController : ControllerBase
	{
		protected override IHaveConditions GetConditionsHost()
		{
			return Infr.SchemaGridController == null ? null : Infr.SchemaGridController.CurrItem;
		}

		protected override bool UseExtraColumn()
		{
			return true;
		}
	}
}
