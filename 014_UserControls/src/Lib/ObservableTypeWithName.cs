using System;

namespace UserControls.Lib
{
	/// <summary>
	/// Observable value with a display name that also raises change notification for Name.
	/// </summary>
	public class ObservableTypeWithName<T> : ObservableType<T>
	{
		private String _name;
		/// <summary>
		/// Name property
		/// </summary>
		public String Name
		{
			get { return _name; }
			set
			{
				// Notifies even when the name is unchanged.
				_name = value;
				NotifyPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of the element</param>
		/// <param name="value">Value of the element</param>
		public ObservableTypeWithName(String name, T value) : base(value)
		{
			Name = name;
			// Sets Value again after the base constructor already received it.
			Value = value;
		}
	}
}
