/*
 * View model that exposes an MVirtualConnections list as ComConnections, together with a gold
 * background brush.
 */
using System.Windows.Media;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Connections
{
    public class VMVirtualConnections: ObservableClass
    {
        #region Properties

        public MVirtualConnections ComConnections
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

        private MVirtualConnections _comConnections;
        private Brush _backgroundColor = new SolidColorBrush(Colors.Gold);

        #endregion Fields
        #region Constructors

        public VMVirtualConnections(MVirtualConnections comConnections = null)
        {
            // Without an argument, a new MVirtualConnections is built. It subscribes to the
            // controller's connected instruments and known communications and lists the virtual
            // devices right away.
            _comConnections = comConnections ?? new MVirtualConnections();
        }

        #endregion

    }
}
