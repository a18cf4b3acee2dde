/*
 * Exposes graph axis settings to the view without keeping copies of the values. Every value
 * property of the nested X and Y axis classes reads and writes
 * MGeckoSettings.Instance.MSettingsData.GraphOptions directly, so the settings object is the only
 * store and other readers see changes at once. One VMXAxisData covers the X axis. Two VMYAxisData
 * instances share one class and differ only in the YAxisE value they use to index YAxes. The
 * boolean properties turn the ScaleMode enum into one flag per mode, and Rescale hands off to the
 * controller.
 */
using EldeTra.MVVM.Settings;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Graph
{
    public class VMGraphOptions : ObservableClass
    {

        #region Getter && Setter

        /// <summary>
        /// These are filled in the constructor. The setters are public but raise no change
        /// notification, so replacing an axis object later is not announced.
        /// </summary>
        public VMXAxisData VMXAxis { get; set; }
        public VMYAxisData VMY1Axis {  get; set; }
        public VMYAxisData VMY2Axis { get; set; }

        #endregion

        #region Constructor

        public VMGraphOptions()
        {
            VMXAxis = new VMXAxisData();
            // Both Y axis objects read the same settings instance. The axis value passed here
            // picks which YAxes entry each one uses.
            VMY1Axis = new VMYAxisData(MSettingsData.GraphOptionsParameters.YAxisE.Y1Axis);
            VMY2Axis = new VMYAxisData(MSettingsData.GraphOptionsParameters.YAxisE.Y2Axis);
        }

        /// <summary>
        /// Holds no state of its own; the controller does the rescale work.
        /// </summary>
        public void Rescale()
        {
            Core.Controller.Instance.GraphRescale();
        }

        #endregion

        /// <summary>
        /// Has no fields. Each getter reads the current settings, so a value changed elsewhere
        /// shows on the next read.
        /// </summary>
        public class VMXAxisData : ObservableClass
        {
            public MSettingsData.GraphOptionsParameters.ScaleModeE ScaleMode
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.ScaleMode;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.ScaleMode = value;
                    RaisePropertyChanged(nameof(ScaleMode));
                }
            }

            /// <summary>
            /// Reads true when ScaleMode is AutoScale. Setting false is ignored, so the mode
            /// changes only when some mode flag is set true. Example: setting AutoScale = false
            /// while in FixScale leaves FixScale in place.
            /// </summary>
            public bool AutoScale
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.ScaleMode == MSettingsData.GraphOptionsParameters.ScaleModeE.AutoScale;
                }
                set
                {
                    if (value == true)
                    {
                        MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.ScaleMode = MSettingsData.GraphOptionsParameters.ScaleModeE.AutoScale;
                        RaisePropertyChanged(nameof(AutoScale));
                    }
                }
            }

            /// <summary>
            /// Same rule as AutoScale: only true writes, and it writes FixScale into ScaleMode.
            /// </summary>
            public bool FixScale
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.ScaleMode == MSettingsData.GraphOptionsParameters.ScaleModeE.FixScale;
                }
                set
                {
                    if (value == true)
                    {
                        MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.ScaleMode = MSettingsData.GraphOptionsParameters.ScaleModeE.FixScale;
                        RaisePropertyChanged(nameof(FixScale));
                    }
                }
            }
            

            /// <summary>
            /// Minutes and seconds are stored as separate settings fields. This class neither
            /// converts between them nor checks their range.
            /// </summary>
            public int TimeWindowInMin
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.TimeWindowInMin;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.TimeWindowInMin = value;
                    RaisePropertyChanged(nameof(TimeWindowInMin));
                }
            }

            public int TimeWindowInSec
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.TimeWindowInSec;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.TimeWindowInSec = value;
                    RaisePropertyChanged(nameof(TimeWindowInSec));
                }
            }

            /// <summary>
            /// Passed to the settings unchanged; no percent range is enforced here.
            /// </summary>
            public int GapInPercent
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.GapInPercent;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.GapInPercent = value;
                    RaisePropertyChanged(nameof(GapInPercent));
                }
            }

            /// <summary>
            /// An int here, while the Y axis Hysteresis is a double.
            /// </summary>
            public int Hysteresis
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.Hysteresis;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.Hysteresis = value;
                    RaisePropertyChanged(nameof(Hysteresis));
                }
            }

            public VMXAxisData()
            {
                RaisePropertyChanged(nameof(ScaleMode));
                RaisePropertyChanged(nameof(AutoScale));
                RaisePropertyChanged(nameof(FixScale));
                RaisePropertyChanged(nameof(TimeWindowInMin));
                RaisePropertyChanged(nameof(TimeWindowInSec));
                RaisePropertyChanged(nameof(GapInPercent));
                RaisePropertyChanged(nameof(Hysteresis));
            }
        }


        /// <summary>
        /// The Y-axis counterpart of VMXAxisData. It adds a FixedRange mode and Minimum, Maximum,
        /// Range and half-range hysteresis values, all read from YAxes[_axis].
        /// </summary>
        public class VMYAxisData : ObservableClass
        {
            /// <summary>
            /// Fixed for the life of the instance; every property uses it to pick its entry in
            /// YAxes.
            /// </summary>
            private readonly MSettingsData.GraphOptionsParameters.YAxisE _axis;
            public MSettingsData.GraphOptionsParameters.ScaleModeE ScaleMode
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].ScaleMode;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].ScaleMode = value;
                    RaisePropertyChanged(nameof(ScaleMode));
                }
            }

            /// <summary>
            /// Three mode flags cover AutoScale, FixScale and FixedRange. As on the X axis, only a
            /// true assignment writes ScaleMode.
            /// </summary>
            public bool AutoScale
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].ScaleMode == MSettingsData.GraphOptionsParameters.ScaleModeE.AutoScale;
                }
                set
                {
                    if (value == true)
                    {
                        MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].ScaleMode = MSettingsData.GraphOptionsParameters.ScaleModeE.AutoScale;
                        RaisePropertyChanged(nameof(AutoScale));
                    }
                }
            }

            public bool FixScale
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].ScaleMode == MSettingsData.GraphOptionsParameters.ScaleModeE.FixScale;
                }
                set
                {
                    if (value == true)
                    {
                        MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].ScaleMode = MSettingsData.GraphOptionsParameters.ScaleModeE.FixScale;
                        RaisePropertyChanged(nameof(FixScale));
                    }
                }
            }

            /// <summary>
            /// FixedRange exists only on the Y axis; the X axis has no such mode.
            /// </summary>
            public bool FixedRange
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].ScaleMode == MSettingsData.GraphOptionsParameters.ScaleModeE.FixedRange;
                }
                set
                {
                    if (value == true)
                    {
                        MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].ScaleMode = MSettingsData.GraphOptionsParameters.ScaleModeE.FixedRange;
                        RaisePropertyChanged(nameof(FixedRange));
                    }
                }
            }

            /// <summary>
            /// Minimum and Maximum are stored as given. No check here keeps Minimum below Maximum.
            /// </summary>
            public double Minimum
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].Minimum;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].Minimum = value;
                    RaisePropertyChanged(nameof(Minimum));
                }
            }

            public double Maximum
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].Maximum;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].Maximum = value;
                    RaisePropertyChanged(nameof(Maximum));
                }
            }

            /// <summary>
            /// Stored beside Minimum and Maximum; how the graph combines them with the scale mode
            /// is decided outside this class.
            /// </summary>
            public double Range
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].Range;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].Range = value;
                    RaisePropertyChanged(nameof(Range));
                }
            }

            public double Hysteresis
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].Hysteresis;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].Hysteresis = value;
                    RaisePropertyChanged(nameof(Hysteresis));
                }
            }

            /// <summary>
            /// A flag stored next to Hysteresis. This class only passes the value through.
            /// </summary>
            public bool UseHalfRangeHysteresis
            {
                get
                {
                    return MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].UseHalfRangeHysteresis;
                }
                set
                {
                    MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[_axis].UseHalfRangeHysteresis = value;
                    RaisePropertyChanged(nameof(UseHalfRangeHysteresis));
                }
            }

            public VMYAxisData(MSettingsData.GraphOptionsParameters.YAxisE axis)
            {
                // Must be assigned before anything reads a property, because every getter indexes
                // YAxes with _axis.
                _axis = axis;
                RaisePropertyChanged(nameof(ScaleMode));
                RaisePropertyChanged(nameof(Minimum));
                RaisePropertyChanged(nameof(Maximum));
                RaisePropertyChanged(nameof(Range));
                RaisePropertyChanged(nameof(Hysteresis));
                RaisePropertyChanged(nameof(UseHalfRangeHysteresis));
            }
        }
    }

}
