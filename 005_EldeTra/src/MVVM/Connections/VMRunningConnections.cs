/*
 * View model that exposes an MRunningConnections list as ComConnections, together with a light
 * green background brush.
 */
using System.Windows.Media;
using EldeTra.Core;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Connections
{
    public class VMRunningConnections : ObservableClass
    { 
        public MRunningConnections ComConnections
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
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                RaisePropertyChanged();
            }
        }

        public RelayCommand RelayCommandDisconnect { get; private set; }
        private MRunningConnections _comConnections;
        /// <summary>
        /// Light green here, against gold in the Ethernet and virtual view models.
        /// </summary>
        private Brush _backgroundColor = new SolidColorBrush(Colors.LightGreen);

        #region Constructors

        public VMRunningConnections(MRunningConnections comConnections = null)
        {
            // A null argument creates a new MRunningConnections, which subscribes to
            // Controller.Instance.InstrumentsConnected and builds its rows from it. A list that is
            // given is used as it is.
            if (comConnections==null)
            {
                _comConnections = new MRunningConnections();
            }
            else
            {
                _comConnections = comConnections;
            }
            
        }

        #endregion


    }
}
