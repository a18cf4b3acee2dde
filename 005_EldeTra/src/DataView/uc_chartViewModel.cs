/*
 * Backs a chart view with a date-to-value data series and a legend whose labels track the channels
 * of the assigned graph model. UpdateLegend walks the Y and then the Y2 channel collections,
 * looking each channel up among the existing labels by unique name. It either adds a prefixed
 * label or refreshes the description of the one it found. SciGraphModel is not set by the
 * constructor, so it must be assigned before UpdateLegend is called.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using EldeTra.MVVM.Graph;
using DRASATIX.WPF.Tools.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;

namespace EldeTra.DataView
{
    public class uc_chartViewModel : ObservableClass
    {
        public MGraphSci SciGraphModel { get; set; }
        private IDataSeries<DateTime, double> _dataSeries0;

        public RelayCommand RelayCommandPause { get; private set; }

        /// <summary>
        /// Getter for Graph Legend
        /// </summary>
        public GraphLegend Legend { get; set; }

        public uc_chartViewModel()
        {
            Legend = new GraphLegend();
      

            // Starts with an empty series, so ChartData is not null before a caller replaces it.
            _dataSeries0 = new XyDataSeries<DateTime, double>();
        }

        public IDataSeries<DateTime, double> ChartData
        {
            get
            {
                return _dataSeries0;
            }
            set
            {
                _dataSeries0 = value;
                this.RaisePropertyChanged("ChartData");
            }
        }



        /// <summary>
        /// Static palette of twenty colors shared by every instance; the last five entries are the
        /// same color.
        /// </summary>
        public static readonly IList<Color> _colors = new Color[]
        {
            Colors.White,
            Colors.Yellow,
            Color.FromArgb(255, 0, 128, 128),
            Color.FromArgb(255, 176, 196, 222),
            Color.FromArgb(255, 255, 182, 193),
            Colors.Purple,
            Color.FromArgb(255, 245, 222, 179),
            Color.FromArgb(255, 173, 216, 230),
            Color.FromArgb(255, 250, 128, 114),
            Color.FromArgb(255, 144, 238, 144),
            Colors.Orange,
            Color.FromArgb(255, 192, 192, 192),
            Color.FromArgb(255, 255, 99, 71),
            Color.FromArgb(255, 205, 133, 63),
            Color.FromArgb(255, 64, 224, 208),
            Color.FromArgb(255, 244, 164, 96),
            Color.FromArgb(255, 244, 164, 96),
            Color.FromArgb(255, 244, 164, 96),
            Color.FromArgb(255, 244, 164, 96),
            Color.FromArgb(255, 244, 164, 96)
        };

        /// <summary>
        /// Labels are only added or updated, never removed, and colors are set only when a label is
        /// created. A channel present in both collections gets a single label, and the Y2 pass
        /// overwrites its "Y: ..." description with "Y2: ...".
        /// </summary>
        public void UpdateLegend()
        {
            foreach (MGraphSci.SciChannel c in SciGraphModel.YAxisChannelCollection)
            {
                ChannelLabel cl = FindChannel(Legend.Labels, c);
                if (cl == null)
                {
                    // The new label's key is built from the channel's instrument data and channel
                    // key. Later lookups compare its Name with GraphChannel.Unique.Name, so the
                    // two must agree for the label to be found again.
                    Legend.Labels.Add(new ChannelLabel("Y: " + c.GraphChannel.BasicInstrumentChannel.FullDescription, c.ChannelColor,
                        new Unique(c.GraphChannel.BasicInstrumentData, c.GraphChannel.BasicInstrumentChannel.Key)));
                }
                else
                {
                    cl.Description = "Y: " + c.GraphChannel.BasicInstrumentChannel.FullDescription;
                }
            }
            foreach (MGraphSci.SciChannel c in SciGraphModel.Y2AxisChannelCollection)
            {
                ChannelLabel cl = FindChannel(Legend.Labels, c);
                if (cl == null)
                {
                    Legend.Labels.Add(new ChannelLabel("Y2: " + c.GraphChannel.BasicInstrumentChannel.FullDescription, c.ChannelColor,
                        new Unique(c.GraphChannel.BasicInstrumentData, c.GraphChannel.BasicInstrumentChannel.Key)));
                }
                else
                {
                    cl.Description = "Y2: " + c.GraphChannel.BasicInstrumentChannel.FullDescription;
                }
            }
        }

        /// <summary>
        /// Linear search returning the first label whose key name equals the channel's unique name,
        /// or null when none matches or the list is empty.
        /// </summary>
        private ChannelLabel FindChannel(ObservableCollection<ChannelLabel> labels, MGraphSci.SciChannel channel)
        {
            foreach(ChannelLabel cl in labels)
            {
                // string.CompareTo is culture-sensitive, so equality here follows the current
                // culture's comparison rather than an ordinal one.
                if(channel.GraphChannel.Unique.Name.CompareTo(cl.UniqueKey.Name) == 0) { return cl; }
            }
            return null;
        }

        /// <summary>
        /// One legend entry: Description and ForegroundColor notify the view when changed, while
        /// IsPaused and UniqueKey do not.
        /// </summary>
        public class ChannelLabel : ObservableClass
        {
            public bool IsPaused { get; set; }
            public Unique UniqueKey { get; set; }

            private string _description;
            public string Description
            {
                get { return _description; }
                set { _description = value; RaisePropertyChanged("Description"); }
            }


            /// <summary>
            /// This default is replaced by each constructor.
            /// </summary>
            private Brush _foregroundColor = Brushes.DarkSeaGreen;
            public Brush ForegroundColor
            {
                get { return _foregroundColor; }
                set { _foregroundColor = value; RaisePropertyChanged("ForegroundColor"); }
            }

            public ChannelLabel(string label, Brush channelColor, Unique uniqueKey)
            {
                Description = label;
                ForegroundColor = channelColor;
                UniqueKey = uniqueKey;
            }

            /// <summary>
            /// Wraps the given color in a new SolidColorBrush, so callers can pass either a Color
            /// or a ready brush.
            /// </summary>
            public ChannelLabel(string label, Color channelColor, Unique uniqueKey)
            {
                Description = label;
                ForegroundColor = new SolidColorBrush(channelColor);
                UniqueKey = uniqueKey;
            }
        }

        public class GraphLegend : ObservableClass
        {
            #region Notifiable Fields

            private string _title = "Legend:";
            public string Title
            {
                get { return _title; }
                set { _title = value; RaisePropertyChanged("Title"); }
            }

            #endregion

            /// <summary>
            /// An ObservableCollection, so labels added by UpdateLegend appear in a bound view
            /// without extra notification.
            /// </summary>
            public ObservableCollection<ChannelLabel> Labels { get; set; }

            #region Constructor

            public GraphLegend()
            {
                Labels = new ObservableCollection<ChannelLabel>();
            }

            #endregion
        }
    }
}
