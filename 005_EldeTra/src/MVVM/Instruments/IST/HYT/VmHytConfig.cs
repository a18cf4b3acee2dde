/*
 * Exposes an MHytConfig as Model for binding; it raises no notifications of its own, so replacing
 * Model is not reported.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EldeTra.MVVM.Instruments.IST.HYT
{
    public class VmHytConfig : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public MHytConfig Model { get; set; }

        /// <summary>
        /// Starts with an empty grid, neither the defaults nor the saved file.
        /// </summary>
        public VmHytConfig()
        {
            Model = new MHytConfig();
        }

        public VmHytConfig(MHytConfig model)
        {
            Model = model;
        }
    }
}
