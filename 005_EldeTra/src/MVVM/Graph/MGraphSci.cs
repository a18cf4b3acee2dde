/*
 * Keeps the chart series for two Y axes, one collection per axis. Each SciChannel wraps a graph
 * channel with a size-bounded data series, a unit caption, a line colour and a flag telling
 * whether the instrument history has been copied into the series. UpdateChannels brings both
 * collections in line with the configured channel lists, recolours them when a main window exists
 * and rereads the unit captions. LoadHistory and ClearHistory pass on to every channel of both
 * axes.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using EldeTra.Core;
using EldeTra.MVVM.Settings;
using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using EldeTra.Data;
using DRASATIX.WPF.Tools.Physics;
using System.Timers;
using NLog;
using DRASATIX.WPF.Tools.Command;
using EldeTra.Properties;
using System.Windows;

namespace EldeTra.MVVM.Graph
{
    public class MGraphSci
    {

        #region properties

        public bool IsPaused { get; set; }

        /// <summary>
        /// Channels for the first Y axis, kept in line with ChannelsY00 by UpdateChannels; the next
        /// collection does the same with ChannelsY01.
        /// </summary>
        public ObservableCollection<SciChannel> YAxisChannelCollection { get; set; }

        public ObservableCollection<SciChannel> Y2AxisChannelCollection { get; set; }



        #region nested class

        /// <summary>
        /// Wraps one MGraphChannel with its chart series, colour and user unit caption, and tracks
        /// whether the instrument history was copied into the series.
        /// </summary>
        public class SciChannel : ObservableClass
        {
            #region Properties

            private MGraphChannel _graphChannel;
            public MGraphChannel GraphChannel
            {
                get { return _graphChannel; }
                set
                {
                    _graphChannel = value;
                    base.RaisePropertyChanged("GraphChannel");
                }
            }

            /// <summary>
            /// Holds at most FifoCapacity points, which the constructor sets to FifoSize.
            /// </summary>
            public XyDataSeries<DateTime, double> Series { get; set; }

            /// <summary>
            /// Read from the measurement settings in the constructor.
            /// </summary>
            public Int32 FifoSize { get; set; }

            /// <summary>
            /// Kept untyped (a Color once set), so a channel loads where WPF is absent.
            /// </summary>
            private object _channelColor;
            public System.Windows.Media.Color ChannelColor
            {
                // Until a colour is set, the getter returns default(Color), with all four
                // components zero.
                get { return _channelColor == null ? default(Color) : (Color)_channelColor; }
                set { _channelColor = value; }
            }

            public string Unit { get; set; }

            public bool HistoryLoaded { get; set; }

            /// <summary>
            /// Snapshot of the instrument history taken by the last LoadHistory.
            /// </summary>
            private ValueDictionary[] History { get; set; }
            #endregion Properties

            /// <summary>
            /// The user unit caption for the channel key is read here; the history is loaded only
            /// by a later LoadHistory call.
            /// </summary>
            public SciChannel(MGraphChannel graphChannel)
            {
                GraphChannel = graphChannel;
                FifoSize = Controller.Instance.FeatureSet.WorkflowSettings.Measurement.NumOfDataPoints;
                Series = new XyDataSeries<DateTime, double>() { FifoCapacity = FifoSize };
                Unit = GraphChannel.BasicInstrumentData.GetStringUnitUser(GraphChannel.BasicInstrumentChannel.Key);

                this.HistoryLoaded = false;
            }

            /// <summary>
            /// Fills the series from the instrument history once, or again when reload is true.
            /// Each record holding this channel's key gives one point. Its value is converted with
            /// FromSI into the user unit assigned to the category of the channel's machine unit,
            /// and a dimensionless user unit gives the fixed value -991. With three records, two of
            /// which hold the key, two points are appended in one Append call. An exception leaves
            /// HistoryLoaded false, so the next call tries again.
            /// </summary>
            public void LoadHistory(bool reload=false)
            {
                if (!this.HistoryLoaded | reload)
                {
                    try
                    {
                        double value = 0;
                        // Clearing first keeps a reload from duplicating points already in the
                        // series.
                        Series.Clear();
                        History = GraphChannel.BasicInstrumentData.History.GetAll();
                        List<DateTime> timestampList = new List<DateTime>();
                        List<double> valueList = new List<double>();
                        foreach (ValueDictionary item in History)
                        {
                            if (item.ContainsKey(GraphChannel.BasicInstrumentChannel.Key))
                            {
                                Physics.UnitE from = GraphChannel.BasicInstrumentChannel.UnitMachine;
                                Physics.UnitE to = Physics.UnitMan.Instance.GetAssignedUserUnit(Physics.UnitMan.Instance.GetCategory(from), from);

                                if (to != Physics.UnitE.DimensionlessWithNoFactor)
                                {
                                    value = Physics.UnitMan.Instance.FromSI(item[GraphChannel.BasicInstrumentChannel.Key], to);
                                }
                                else
                                {
                                    value = -991;
                                }
                                timestampList.Add(item.TimeStamp);
                                valueList.Add(value);
                            }
                        }
                        Series.Append(timestampList, valueList);
                        this.HistoryLoaded = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            public void ClearHistory()
            {
                // Only a loaded channel clears anything. The history belongs to the instrument
                // data, so other channels of the same instrument find it empty on their next load,
                // while their own HistoryLoaded flag stays true.
                if (this.HistoryLoaded)
                {
                    try
                    {
                        GraphChannel.BasicInstrumentData.History.Clear();                        
                        Series.Clear();
                        this.HistoryLoaded = false;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// Always empties the series. With withHistory the instrument history is cleared first,
            /// but only if this channel had loaded it.
            /// </summary>
            public void ClearGraph(bool withHistory)
            {
                if (withHistory)
                {
                    ClearHistory();
                }
                Series.Clear();
            }

            /// <summary>
            /// Palette colours are used by index. From index 20 on, each call picks a random opaque
            /// colour with components from 0 to 254, so such a channel can change colour on every
            /// update. For example, with three Y1 channels the second Y2 channel gets index 4,
            /// light pink.
            /// </summary>
            public void ChangeColor(int colorIdx)
            {
                if (colorIdx < Palette.colors.Count)
                {
                    ChannelColor = Palette.colors[colorIdx];
                }
                else
                {
                    // in case we have more channels than colors
                    ChannelColor = Color.FromArgb(255, (byte)Palette.rnd.Next(255), (byte)Palette.rnd.Next(255), (byte)Palette.rnd.Next(255));
                }
            }
            #endregion nested class

            private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

            /// <summary>
            /// The line colours, in a class of their own so a channel loads where WPF is absent.
            /// </summary>
            private static class Palette
            {
                /// <summary>
                /// Twenty entries; the last five are the same sandy brown.
                /// </summary>
                internal static readonly IList<Color> colors = new[]
                                                   {
                                                       System.Windows.Media.Colors.White,
                                                       System.Windows.Media.Colors.Yellow,
                                                       System.Windows.Media.Color.FromArgb(0xFF, 0x00, 0x80, 0x80),   // teal
                                                       System.Windows.Media.Color.FromArgb(0xFF, 176, 196, 222),      // light steel
                                                       System.Windows.Media.Color.FromArgb(0xFF, 255, 182, 193),      // light pink
                                                       System.Windows.Media.Colors.Purple,
                                                       System.Windows.Media.Color.FromArgb(0xFF, 245, 222, 179),      // wheat                                                   
                                                       System.Windows.Media.Color.FromArgb(0xFF, 173, 216, 230),      // light blue
                                                       System.Windows.Media.Color.FromArgb(0xFF, 250, 128, 114),      // salmon
                                                       System.Windows.Media.Color.FromArgb(0xFF, 144, 238, 144),      // light green
                                                       System.Windows.Media.Colors.Orange,
                                                       System.Windows.Media.Color.FromArgb(0xFF, 192, 192, 192),      // silver                                                     
                                                       System.Windows.Media.Color.FromArgb(0xFF, 255, 99, 71),        // tomato
                                                       System.Windows.Media.Color.FromArgb(0xFF, 205, 133, 63),       // peru
                                                       System.Windows.Media.Color.FromArgb(0xFF, 64, 224, 208),       // tourquoise
                                                       System.Windows.Media.Color.FromArgb(0xFF, 244, 164, 96),       // sandy brown 
                                                       System.Windows.Media.Color.FromArgb(0xFF, 244, 164, 96),       
                                                       System.Windows.Media.Color.FromArgb(0xFF, 244, 164, 96),       
                                                       System.Windows.Media.Color.FromArgb(0xFF, 244, 164, 96),       
                                                       System.Windows.Media.Color.FromArgb(0xFF, 244, 164, 96),       
                                                   };


                /// <summary>
                /// One generator shared by all channels.
                /// </summary>
                internal static System.Random rnd = new System.Random();
            }
        };

        #endregion Properties

        #region CTOR

        /// <summary>
        /// Both collections start empty and are filled by UpdateChannels.
        /// </summary>
        public MGraphSci(MGraphChannelConfig channelModel)
        {
            IsPaused = false;
            YAxisChannelCollection = new ObservableCollection<SciChannel>();
            Y2AxisChannelCollection = new ObservableCollection<SciChannel>();
        }
        #endregion CTOR

        /// <summary>
        /// Y1 is rebuilt before Y2 because the Y2 colour offset is the Y1 count after its update.
        /// The lines are coloured only where the chart is drawn (with the main window).
        /// </summary>
        public void UpdateChannels()
        {
            // channels for graph display
            UpdateChannelCollection(YAxisChannelCollection, Controller.Instance.ChannelConfigViewModel.GraphChannelConfig.ChannelsY00);
            UpdateChannelCollection(Y2AxisChannelCollection, Controller.Instance.ChannelConfigViewModel.GraphChannelConfig.ChannelsY01);
            if (Controller.Instance.HasMainWindow)
            {
                UpdateColors(YAxisChannelCollection, 0);
                UpdateColors(Y2AxisChannelCollection, YAxisChannelCollection.Count);
            }

            // Captions are reread for every channel, so a changed user unit also reaches entries
            // that already exist.
            UpdateUserUnits(YAxisChannelCollection);
            UpdateUserUnits(Y2AxisChannelCollection);
        }


        /// <summary>
        /// Passes reload to every channel of both axes; a channel that is already loaded is skipped
        /// unless reload is true.
        /// </summary>
        public void LoadHistory(bool reload)
        {
            foreach (var c in YAxisChannelCollection)
            {
                c.LoadHistory(reload);
            }
            foreach (var c in Y2AxisChannelCollection)
            {
                c.LoadHistory(reload);
            }
        }

        /// <summary>
        /// Passes on to each channel, which does nothing unless its history was loaded.
        /// </summary>
        public void ClearHistory()
        {
            foreach (var c in YAxisChannelCollection)
            {
                c.ClearHistory();
            }
            foreach (var c in Y2AxisChannelCollection)
            {
                c.ClearHistory();
            }
        }

        /// <summary>
        /// Adds a SciChannel for each configured channel whose Unique.Name is not present yet, then
        /// removes entries whose GraphChannel is no longer in the list. Existing entries keep their
        /// series and loaded points. New ones go to the end, so the collection order, and with it
        /// the colour order, can differ from the configured order.
        /// </summary>
        private void UpdateChannelCollection(ObservableCollection<SciChannel> sciChannelCollection, ObservableCollection<MGraphChannel> channels)
        {

            foreach (var ch in channels)
            {
                // A SciChannel is built for every configured channel but kept only when no entry
                // with the same name exists.
                SciChannel sci = new SciChannel(ch);
                if (sciChannelCollection.FirstOrDefault(sc => sc.GraphChannel.Unique.Name == sci.GraphChannel.Unique.Name) == null)
                {
                    sciChannelCollection.Add(sci);
                }
            }

            // Entries to remove are collected first, because removing from the collection while
            // enumerating it throws.
            List<SciChannel> sciChannelsRemove = new List<SciChannel>();
            foreach (var sci in sciChannelCollection)
            {
                if (!channels.Contains(sci.GraphChannel))
                {
                    sciChannelsRemove.Add(sci);
                }
            }
            foreach (var sci in sciChannelsRemove)
            {
                sciChannelCollection.Remove(sci);
            }
        }

        private void UpdateColors(ObservableCollection<SciChannel> sciChannelCollection, int colorOffset)
        {
            // The colour index is the position plus the offset: Y1 uses 0, 1, 2 and so on, and Y2
            // continues after the Y1 count.
            for (int i = 0; i < sciChannelCollection.Count; i++)
            {
                sciChannelCollection[i].ChangeColor(i + colorOffset);
            }
        }


        private void UpdateUserUnits(ObservableCollection<SciChannel> sciChannelCollection)
        {
            foreach (var yChannel in sciChannelCollection)
            {
                string unitCaption = yChannel.GraphChannel.BasicInstrumentData.GetStringUnitUser(yChannel.GraphChannel.BasicInstrumentChannel.Key);
                yChannel.Unit = unitCaption;
            }
        }
    }
}
