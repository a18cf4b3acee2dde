/*
 * Observable type with no state or behavior beyond ObservableClass.
 */
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Connections
{
    public class MConnections : ObservableClass
    {
        #region Constructors
        public MConnections()
        {
        }
        #endregion
    }
}
