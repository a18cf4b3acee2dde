/*
 * View model that exposes one MVirtualDeviceActors instance and raises a change event when it is
 * replaced.
 */
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Profiler
{
    public class VMVirtualDeviceActors : ObservableClass
    {
        #region members

        private MVirtualDeviceActors _virtualDeviceActors;
        #endregion
        #region properties
        public MVirtualDeviceActors VirtualDeviceActors
        {
            get => _virtualDeviceActors;
            set
            {
                // Changes made inside the model raise the model's own events; this event fires
                // only when the whole instance is swapped.
                _virtualDeviceActors = value;
                RaisePropertyChanged("VirtualDeviceActors");
            }
        }
        #endregion
        #region constructors

        /// <summary>
        /// Starts from a default model: step 0 and a one-hour window from now.
        /// </summary>
        public VMVirtualDeviceActors()
        {
            _virtualDeviceActors = new MVirtualDeviceActors();
        }

        /// <summary>
        /// Stores the given instance as-is without raising a change event, and a null argument is
        /// kept.
        /// </summary>
        public VMVirtualDeviceActors(MVirtualDeviceActors virtualDeviceActors)
        {
            _virtualDeviceActors = virtualDeviceActors;
        }
        #endregion

    }
}
