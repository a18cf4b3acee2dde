/*
 * Pairs a key with a display label and a selection flag, and keeps selection consistent across a
 * shared collection. Each item holds a reference to the collection it sits in. When multi-select
 * is off, selecting one item clears every other item in that collection, so it behaves like a
 * radio button. When multi-select is on, items toggle independently.
 */
using System.Collections.ObjectModel;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
	public class Mapping<T> : System.ComponentModel.INotifyPropertyChanged
	{
		#region Notigy Property Changed

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Data

		public T Key { get; set; }

		public string Value { get; set; } = "";

		private bool _isSelected;
		public bool IsSelected
		{
			get => _isSelected;
			// Other items are cleared before this one's flag changes. Their nested setters stop
			// quickly because each setter acts only when the value actually changes.
			set
			{
				if (_isSelected != value)
				{
					if(!IsMultiSelectAllowed)
					{
						foreach (Mapping<T> mapping in Collection)
						{
							if (mapping != this)
							{
								mapping.IsSelected = false;
							}
						}
					}
					_isSelected = value;
					OnPropertyChanged(nameof(IsSelected));
				}
			}
		}

		public ObservableCollection<Mapping<T>> Collection { get; set; }

		public bool IsMultiSelectAllowed { get; set; }

		public Mapping(ObservableCollection<Mapping<T>> collection, bool isMultiSelectAllowed, T key, string value, bool isSelected = false)
		{
			Key = key;
			Value = value;
			Collection = collection;
			IsMultiSelectAllowed = isMultiSelectAllowed;
			// Collection and the multi-select flag are assigned first because a true isSelected
			// makes this setter walk Collection.
			IsSelected = isSelected;
		}

		#endregion Data
	}
}
