/*
 * Directives grid view: a plain GridView whose add and edit actions come from the controller.
 */
using DevExpress.XtraGrid.Views.Grid;

namespace TallaNix.UI.DirectiveGrid
{
	public class View : ItemsView
	{
		public View() : base("Директивы", new GridView())
		{
		}

		public void SetController(Controller controller)
		{
			SetController(controller.AddItem, controller.EditItem);
		}
	}
}
