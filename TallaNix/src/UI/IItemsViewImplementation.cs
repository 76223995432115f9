using DevExpress.XtraGrid.Views.Grid;

namespace TallaNix.UI
{
	/// <summary>
	/// Gives the column helpers and GridMenuForm the grid of a controller and lets them refresh it.
	/// </summary>
	public interface IItemsViewImplementation
	{
		GridView GridView { get; }
		void ResetView();
	}
}
