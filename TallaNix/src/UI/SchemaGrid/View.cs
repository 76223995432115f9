using DevExpress.XtraGrid.Views.BandedGrid;

namespace TallaNix.UI.SchemaGrid
{
	/// <summary>
	/// A schema grid view whose grid view is banded.
	/// </summary>
	public class View : ItemsView
	{
		internal readonly BandedGridView bandedGridView1;

		public View() : this(new BandedGridView())
		{
		}

		/// <summary>
		/// A base-constructor argument cannot refer to a field, so the chained constructor keeps
		/// one banded view both here and in the base.
		/// </summary>
		private View(BandedGridView bandedGridView) : base("Схемы", bandedGridView)
		{
			bandedGridView1 = bandedGridView;
		}

		public void SetController(Controller controller)
		{
			SetController(controller.AddItem, controller.EditItem);
		}
	}
}
