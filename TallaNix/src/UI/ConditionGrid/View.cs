/*
 * Conditions grid view: a plain GridView whose add and edit actions come from the controller.
 */
using DevExpress.XtraGrid.Views.Grid;

namespace TallaNix.UI.ConditionGrid
{
	public class View : ItemsView
	{
		public View() : base("Условия", new GridView())
		{
		}

		public void SetController(ControllerBase controller)
		{
			SetController(controller.AddItem, controller.EditItem);
		}
	}
}
