/*
 * Callback that AddViews hands to the content menu; each selected item's reason, payload and type
 * arrive in PostActionHandler.
 */
using EldeTra.MVVM.Basic;
using PCLTools.Navigation;
using DRASATIX.WPF.Tools.Physics;
using System;
using static EldeTra.MVVM.Basic.MBasicInstrumentChannel;

namespace EldeTra.MVVM.Fluke7011
{
    public partial class MFluke7011Reader
    {

        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
        }

    }
}
