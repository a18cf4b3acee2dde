using System.Threading.Tasks;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Connections
{
    /// <summary>
    /// View model of the connections panel: the auto-detected and manual COM lists, the Ethernet,
    /// virtual and running connections, and whether the panel is shown.
    /// </summary>
    public class VMConnections : ObservableClass
    {
        #region Properties

        public MComConnections ComConnections { get; private set; }

        public MComManualConnections ComManualConnections { get; private set; }

        public VMEthernetConnections EthernetConnections { get; private set; }

        public VMVirtualConnections VirtualConnections { get; private set; }

        public VMRunningConnections RunningConnections { get; private set; }

        public bool IsDialogVisible
        {
            get { return _isDialogVisible; }
            set
            {
                _isDialogVisible = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Fields

        private bool _isDialogVisible;

        /// <summary>
        /// Counts the show and hide requests, so a delayed hide is dropped when the panel was shown
        /// again meanwhile.
        /// </summary>
        private int _requestCounter;

        #endregion

        #region Constructors

        /// <param name="loadDummyData">fills the lists with sample rows (design time)</param>
        public VMConnections(bool loadDummyData = false)
        {
            ComConnections = new MComConnections(loadDummyData);
            ComManualConnections = new MComManualConnections(loadDummyData);
            EthernetConnections = new VMEthernetConnections(new MEthernetConnections(loadDummyData));
            VirtualConnections = new VMVirtualConnections(new MVirtualConnections(loadDummyData));
            RunningConnections = new VMRunningConnections(new MRunningConnections(loadDummyData));
        }

        #endregion

        public void ShowDialog()
        {
            _requestCounter++;
            IsDialogVisible = true;
        }

        public void HideDialog()
        {
            _requestCounter++;
            IsDialogVisible = false;
        }

        /// <summary>
        /// Hides the panel after the delay unless it is shown again before.
        /// </summary>
        public async void HideDialog(int delayInMs)
        {
            int request = ++_requestCounter;
            await Task.Delay(delayInMs);
            if (request == _requestCounter)
            {
                IsDialogVisible = false;
            }
        }
    }
}
