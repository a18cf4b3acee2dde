/*
 * Bindable model of one measuring channel. Setting Ohms converts the resistance to Temperature
 * through the channel's probe, refreshes the background and raises change notifications for the
 * value and its text forms. The probe's calculation mode picks the ITS-90, ITS-90 sub-range 5 or
 * CVD routine, and any other mode falls to CVD. Label is built from ChannelNo and the probe's
 * label. Several text properties are derived from the Connected flag and the stored numbers, and
 * setters raise the names of the derived properties they affect.
 */
using System.ComponentModel;

using System.Windows.Media;

namespace EldeTra.MVVM.T12
{
    //==================================================================================================================

    public class T12Channel : INotifyPropertyChanged
    {
        #region properties

        //--------------------------------------------------------------------------------------------------------------
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var e = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(e);
        }

        #endregion // INotifyPropertyChanged
        //--------------------------------------------------------------------------------------------------------------
        #region general propertys

        public string Key { get; set; }

        /// <summary>
        /// Starts at -1, so Label reads "CH-1: " plus the probe label until a number is set.
        /// </summary>
        private int channelNo = -1;
        public int ChannelNo
        {
            get { return channelNo; }
            set
            {
                channelNo = value;
                RaisePropertyChanged("ChannelNo");
            }
        }

        private string label = "label";
        public string Label
        {
            // The text is built on each read from ChannelNo and the probe's label; for example,
            // channel 3 and probe label "A" give "CH3: A".
            get { return "CH" + this.ChannelNo + ": " + t12Probe.Label; }
            set { label = value; RaisePropertyChanged("Label"); }
        }

        private bool connected;
        public bool Connected
        {
            get { return connected; }
            set
            {
                connected = value;
                RaisePropertyChanged("Connected");
                RaisePropertyChanged("ConnectedText");
            }
        }

        /// <summary>
        /// This has no notification of its own; the Connected setter raises "ConnectedText" as well.
        /// </summary>
        public string ConnectedText
        {
            get
            {
                if (connected) return "connected";
                else return "disconnected";
            }
        }

        private bool hasNewValue;
        public bool HasNewValue
        {
            get { return hasNewValue; }
            set
            {
                hasNewValue = value;
                RaisePropertyChanged("HasNewValue");
            }
        }
        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region content propertys

        private double raw;
        public double Raw { get { return raw; } set { raw = value; RaisePropertyChanged("Raw"); } }

        private string rawText = "";
        public string RawText { get { return rawText; } set { rawText = value; RaisePropertyChanged("RawText"); } }

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------

        private double ohms;
        public double Ohms
        {
            get { return ohms; }
            set
            {
                ohms = value;

                // Temperature is recomputed, raising its own notifications, before GetColor runs
                // and before Ohms and OhmsText are announced.
                Temperature = CalcTemp(ohms);
                GetColor();

                RaisePropertyChanged("Ohms");
                RaisePropertyChanged("OhmsText");
            }
        }

        /// <summary>
        /// Four decimals plus the ohm sign; for example, 100 gives "100.0000 Ω" in a culture that
        /// uses a decimal point.
        /// </summary>
        public string OhmsText { get { return ohms.ToString("f4") + " Ω"; } }

        /// <summary>
        /// A Color once set; null is transparent. Kept untyped so the channel (a model of the
        /// reader) loads where no WPF is present.
        /// </summary>
        public object BackgroundColor = null;
        /// <summary>
        /// A new brush is created on every read, and a non-null BackgroundColor that is not a Color
        /// makes the cast throw.
        /// </summary>
        public Brush BackgroundBrush { get { return new SolidColorBrush(BackgroundColor == null ? Colors.Transparent : (Color)BackgroundColor); } }

        private double temperature;
        public double Temperature
        {
            get { return temperature; }
            set
            {
                temperature = value;

                RaisePropertyChanged("Temperature");
                RaisePropertyChanged("TemperatureText");
            }
        }

        public string TemperatureText
        {
            get
            {
                // Shows "NC" while disconnected, otherwise three decimals; for example, 21.5 gives
                // "21.500 °C".
                if (!Connected) return "NC";

                return temperature.ToString("f3") + " °C";
            }
        }

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region probe properties

        private T12Probe t12Probe;
        public T12Probe Probe
        {
            get
            {
                return t12Probe;
            }
            set
            {
                // Label depends on the probe, so its notification is raised too.
                t12Probe = value;
                RaisePropertyChanged("Probe");

                RaisePropertyChanged("Label");
            }
        }

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #endregion // properties
        //--------------------------------------------------------------------------------------------------------------
        #region methods

        public T12Channel()
        {
            // A default probe is created so that Label and CalcTemp, which read t12Probe without a
            // null check, work before Probe is assigned.
            t12Probe = new T12Probe();
        }

        void GetColor()
        {
            // Clears the colour when disconnected and otherwise leaves it unchanged;
            // BackgroundBrush is announced in both cases.
            if (!Connected) BackgroundColor = null;

            RaisePropertyChanged("BackgroundBrush");
        }

        private double CalcTemp(double ohms)
        {
            // Values below -900 are passed through unchanged as the temperature instead of being
            // converted.
            if (ohms < -900) return ohms;

            // Only ITS90 and ITS90SubRange5 are checked, so every other mode uses the probe's CVD
            // routine.
            if (t12Probe.TemperatureCalculationMode == CalculationMode.ITS90)
            {
                return t12Probe.calcITS90Celsius(ohms);
            }
            else if (t12Probe.TemperatureCalculationMode == CalculationMode.ITS90SubRange5)
            {
                return t12Probe.calcITS90SubRange5Celsius(ohms);
            }

            return t12Probe.calcCVD(ohms);
        }

        #endregion // methods
    }
}
