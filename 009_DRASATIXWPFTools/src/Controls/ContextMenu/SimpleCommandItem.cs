/*
 * Is a bindable context-menu entry. Its Text and ToolTip are looked up in LanguageMan under its
 * key and under the key plus "_Tooltip", and they are refreshed on every language change. Each
 * setter raises PropertyChanged so that bound menu items update.
 */
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using System.Windows.Input;

namespace DRASATIX.WPF.Tools.Controls.ContextMenu
{
    public class SimpleCommandItem : ObservableClass, ICommandItem
    {

        #region private para
        /// <summary>
        /// Shows "-" until localized text is assigned.
        /// </summary>
        private string _text = "-";
        private string _toolTip = "-";

        #endregion


        public SimpleCommandItem(string key)
        {
            this.Key = key;
            // Texts are filled here for the current language and again whenever it changes; the
            // static event also keeps this item alive.
            LanguageMan.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            // Fills the texts at once. Passing null args is fine because the handler never reads
            // them.
            Instance_LanguageChangedEvent(this, null);


        }

        private void Instance_LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            // A null or empty key skips the lookup, so separators keep "-". Changing Key later
            // does not reload the texts until the next language change.
            if (!string.IsNullOrEmpty(this.Key))
            {
                this.Text = LanguageMan.Instance.GetText(Key);
                this.ToolTip = LanguageMan.Instance.GetText(Key + "_Tooltip");
            }
        }

        public string Key { get; set; }
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                // The string must match the property name, or bindings will not refresh.
                RaisePropertyChanged("Text");
            }
        }

        public string ToolTip
        {
            get
            {
                return _toolTip;
            }
            set
            {
                _toolTip = value;
                RaisePropertyChanged("ToolTip");
            }
        }

        public RelayCommand<object> Command { get; set; }
    }
}
