using System.ComponentModel;

namespace TallaNix.Data
{
	/// <summary>
	/// Base of the model items: raises PropertyChanged for the grids bound to them.
	/// </summary>
	public abstract class ModelData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			NotifyPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void NotifyPropertyChanged(PropertyChangedEventArgs e)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, e);
		}

		/// <summary>
		/// An empty property name tells the bound controls that the whole object changed.
		/// </summary>
		public void Refresh()
		{
			NotifyPropertyChanged(string.Empty);
		}
	}
}
