using System.ComponentModel;
using System.Windows.Media;

namespace DRASATIX.WPF.Tools.UserControls.Menu
{
    /// <summary>
    /// Base of the view models shown as expanders of a menu: visibility, colour and title image.
    /// </summary>
    public class VmMenuBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _isVisible;
        private Brush _backgroundColor;
        private string _titleImagePath;

        public VmMenuBase(bool isVisible)
        {
            _isVisible = isVisible;
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public Brush BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// Pack URI of the image shown in the expander's header.
        /// </summary>
        public string TitleImagePath
        {
            get { return _titleImagePath; }
            set
            {
                _titleImagePath = value;
                OnPropertyChanged("TitleImagePath");
            }
        }
    }
}
