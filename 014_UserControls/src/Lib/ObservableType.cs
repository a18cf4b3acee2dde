using System.ComponentModel;

namespace UserControls.Lib
{
	/// <summary>
	/// Observable value: setting Value raises change notification for Value.
	/// </summary>
	public class ObservableType<T> : INotifyPropertyChanged
	{
		private T _value;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Value property
		/// </summary>
		public T Value
		{
			get { return _value; }
			set
			{
				_value = value;
				NotifyPropertyChanged("Value");
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Value of the element</param>
		public ObservableType(T value)
		{
			Value = value;
		}

		/// <summary>
		/// Raises PropertyChanged for the named property.
		/// </summary>
		protected void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
