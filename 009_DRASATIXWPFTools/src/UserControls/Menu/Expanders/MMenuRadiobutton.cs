using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;

namespace DRASATIX.WPF.Tools.UserControls.Menu.Expanders
{
    /// <summary>
    /// Model of a radio button group: a title, the choices with their texts, and the selected
    /// value, which is read and written through the given delegates.
    /// </summary>
    public class MMenuRadiobutton<T> : ObservableClass
    {
        private readonly Func<T> _getValue;
        private readonly Action<T> _setValue;

        /// <summary>
        /// The choices are all members of the enum T.
        /// </summary>
        public MMenuRadiobutton(string title, Func<T> getValue, Action<T> setValue, Func<List<INotifyPropertyChanged>> registerPropertyChangedEvents)
            : this(title, getValue, setValue, Enum.GetValues(typeof(T)).Cast<T>(), registerPropertyChangedEvents)
        {
        }

        /// <summary>
        /// A change raised by any of the objects registerPropertyChangedEvents returns re-reads the
        /// selected value.
        /// </summary>
        public MMenuRadiobutton(string title, Func<T> getValue, Action<T> setValue, IEnumerable<T> values, Func<List<INotifyPropertyChanged>> registerPropertyChangedEvents)
        {
            Title = title;
            _getValue = getValue;
            _setValue = setValue;

            // Enum members are shown translated, strings (e.g. language keys) as they are.
            EnumInfo = new Dictionary<object, string>();
            foreach (T value in values)
            {
                EnumInfo[value] = value is Enum e ? LanguageMan.Instance.GetText(e) : value.ToString();
            }

            List<INotifyPropertyChanged> sources = registerPropertyChangedEvents?.Invoke();
            if (sources != null)
            {
                foreach (INotifyPropertyChanged source in sources)
                {
                    source.PropertyChanged += (s, e) => RaisePropertyChanged(nameof(SelectedValue));
                }
            }
        }

        public string Title { get; private set; }

        /// <summary>
        /// Value of each choice and its text.
        /// </summary>
        public Dictionary<object, string> EnumInfo { get; private set; }

        public T SelectedValue
        {
            get { return _getValue(); }
            set
            {
                _setValue(value);
                RaisePropertyChanged(nameof(SelectedValue));
            }
        }
    }
}
