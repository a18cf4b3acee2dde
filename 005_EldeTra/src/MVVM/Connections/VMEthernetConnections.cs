/*
 * View model that exposes an MEthernetConnections list as ComConnections, together with a gold
 * background brush for the view.
 */
using System.Windows.Media;
using DRASATIX.WPF.Tools.Command;
using System.Windows.Controls;

namespace EldeTra.MVVM.Connections
{
    public class VMEthernetConnections: ObservableClass
    {
        #region Properties

        public MEthernetConnections ComConnections
        {
            get
            {
                return _comConnections;
            }
            set
            {
                _comConnections = value;
                RaisePropertyChanged();
            }
        }

        public Brush BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                _backgroundColor = value;
                RaisePropertyChanged();
            }
        }
        #endregion
        #region Commands

        public RelayCommand<string> RelayCommandConnect { get; private set; }

 
        #endregion
        #region Fields

        private MEthernetConnections _comConnections;
        /// <summary>
        /// Starts as gold; setting BackgroundColor replaces the brush.
        /// </summary>
        private Brush _backgroundColor = new SolidColorBrush(Colors.Gold);

        #endregion Fields
        #region Constructors

        public VMEthernetConnections(MEthernetConnections comConnections = null)
        {
            // With no list given, a new MEthernetConnections is created. It subscribes to the
            // controller's collections and fills its rows at once.
            _comConnections = comConnections ?? new MEthernetConnections();
        }

        #endregion

    }
}
