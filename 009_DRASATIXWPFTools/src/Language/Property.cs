/*
 * Holds the current text for one translation key and copies it into every registered
 * ObservableProperty<string> when LanguageHasChanged is called. The Text setter raises a change
 * notification but does not update those observers.
 */
using DRASATIX.WPF.Tools.Command;
using System.Collections.ObjectModel;

namespace DRASATIX.WPF.Tools.Language
{
    public class Property : ObservableClass
    {

        public string Key { get; private set; }


        private string _text = "Undefined";

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        public ObservableCollection<ObservableProperty<string>> ObservableProperties { get; set; } = new ObservableCollection<ObservableProperty<string>>();
        public Property(string key, string text)
        {
            Key = key;
            Text = text;
        }

        public void Register(ObservableProperty<string> property)
        {
            // Duplicates are ignored, so an observable registered twice still receives each text
            // once.
            if (!ObservableProperties.Contains(property))
            {
                ObservableProperties.Add(property);
            }
        }

        public void Unregister(ObservableProperty<string> property)
        {
            if (ObservableProperties.Contains(property))
            {
                ObservableProperties.Remove(property);
            }
        }
        public void LanguageHasChanged(Language language)
        {
            // A key missing from language yields "[*]" plus the key, and that text then reaches
            // every observer.
            Text = language.GetText(Key);

            for (int i = 0; i < ObservableProperties.Count; i++)
            {
                ObservableProperties[i].Content = Text;
            }
        }
    }
}
