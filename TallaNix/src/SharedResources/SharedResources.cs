using System.ComponentModel;
using System.Drawing;

namespace SharedResources
{
	/// <summary>
	/// Images shared by the grids' menus. The pictures are blank placeholders.
	/// </summary>
	public class SharedImageCollectionComponent : Component
	{
		private static SharedImageCollectionComponent _instance;

		public static SharedImageCollectionComponent Instance
		{
			get { return _instance ?? (_instance = new SharedImageCollectionComponent()); }
		}

		private readonly Image _boxAdd24 = new Bitmap(24, 24);
		private readonly Image _boxDel24 = new Bitmap(24, 24);

		public Image BoxAdd24 { get { return _boxAdd24; } }
		public Image BoxDel24 { get { return _boxDel24; } }
	}

	/// <summary>
	/// Image list of a view's bar manager; it holds no images.
	/// </summary>
	public class ImageCollectionView : Component, ISupportInitialize
	{
		public ImageCollectionView(IContainer container)
		{
			container.Add(this);
		}

		public Size ImageSize { get; set; }

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}
