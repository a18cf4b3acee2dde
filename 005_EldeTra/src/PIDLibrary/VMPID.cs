using DRASATIX.WPF.Tools.Command;

namespace PIDLibrary
{
    /// <summary>
    /// View model of the PID settings shown in the step motor settings dialog.
    /// </summary>
    public class VMPID : ObservableClass
    {
        private MPID _model;
        private string _setPointHeight = "Auto";

        /// <summary>
        /// The PID settings edited.
        /// </summary>
        public MPID OP_Model { get { return _model; } set { _model = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Height of the set point row ("Auto" shows it, "0" hides it where the owner edits the
        /// set point itself).
        /// </summary>
        public string OP_SetPointHeight { get { return _setPointHeight; } set { _setPointHeight = value; RaisePropertyChanged(); } }
    }
}
