using System.ComponentModel;

namespace TallaNix.Data
{
	/// <summary>
	/// Scripts of one schema
	/// </summary>
	public class ScriptCollection : BindingList<Script>
	{
	}
}
