using System.Resources;

namespace TallaNix.Properties
{
	/// <summary>
	/// The program's resources; it embeds no assemblies.
	/// </summary>
	internal class Resources
	{
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			get { return _resourceManager ?? (_resourceManager = new ResourceManager("TallaNix.Properties.Resources", typeof(Resources).Assembly)); }
		}
	}
}
