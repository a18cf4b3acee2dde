// Stand-in for the Nicenis library's observable base class, which no package serves; written from
// the callers in 014's Report/.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Nicenis.ComponentModel
{
	/// <summary>
	/// Observable base: SetProperty stores a new value in its field and raises PropertyChanged
	/// under the calling property's name.
	/// </summary>
	public class PropertyObservable : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Sets the field and raises PropertyChanged when the value differs; returns whether it did.
		/// </summary>
		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			return true;
		}
	}
}
