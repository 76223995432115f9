using System.Windows.Forms;

namespace TallaNix.UI
{
	/// <summary>
	/// A controller whose view is hosted in the main window.
	/// </summary>
	public interface IContentController
	{
		Control View { get; }
	}
}
