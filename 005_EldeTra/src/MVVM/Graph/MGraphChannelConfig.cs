using System.Collections.ObjectModel;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Graph
{
    /// <summary>
    /// The channels shown on the chart: ChannelsY00 on the first Y axis, ChannelsY01 on the second.
    /// </summary>
    public class MGraphChannelConfig : ObservableClass
    {
        public ObservableCollection<MGraphChannel> ChannelsY00 { get; private set; } = new ObservableCollection<MGraphChannel>();
        public ObservableCollection<MGraphChannel> ChannelsY01 { get; private set; } = new ObservableCollection<MGraphChannel>();
    }
}
