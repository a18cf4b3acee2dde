/*
 * Holds one displayed channel: its number, probe, connection state, raw reading, resistance and
 * the temperature derived from it, each raising change notifications for binding. Setting Ohms
 * drives the chain: it computes Temperature with the probe's chosen method, refreshes the
 * background brush, and then announces Ohms and OhmsText. Derived text properties such as
 * ConnectedText, TemperatureText and Label have no setters of their own, so the setters they
 * depend on raise their names as well. The constructor creates a default T12Probe, so Label and
 * the temperature methods have a probe before Probe is assigned.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using NLog;

namespace EldeTra.MVVM.TB
{
    public class T12Channel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(args);
        }

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged();
            }
        }


        public string Key { get; set; }

        private int channelNo = -1;

        public int ChannelNo
        {
            get { return channelNo; }
            set
            {
                channelNo = value;
                RaisePropertyChanged();
            }
        }

        string label = "label";

        public string Label
        {
            // Built from ChannelNo and the probe's label. For example, channel 3 with probe label
            // "PT1" gives "CH3: PT1".
            get { return "CH" + ChannelNo + ": " + t12Probe.Label; }
            set
            {
                label = value;
                RaisePropertyChanged();
            }
        }

        private bool connected;

        public bool Connected
        {
            get { return connected; }
            set
            {
                connected = value;
                RaisePropertyChanged();
                // ConnectedText and TemperatureText both read connected, so their bindings are
                // refreshed here.
                RaisePropertyChanged("ConnectedText");
                RaisePropertyChanged("TemperatureText");
            }
        }

        public string ConnectedText
        {
            get
            {
                if (connected)
                    return "connected";
                return "disconnected";
            }
        }

        private bool hasNewValue;

        public bool HasNewValue
        {
            get { return hasNewValue; }
            set
            {
                hasNewValue = value;
                RaisePropertyChanged();
            }
        }

        private double raw;

        public double Raw
        {
            get { return raw; }
            set
            {
                raw = value;
                RaisePropertyChanged();
            }
        }

        private string rawText = "";

        public string RawText
        {
            get { return rawText; }
            set
            {
                rawText = value;
                RaisePropertyChanged("RawText");
            }
        }

        private double ohms;

        public double Ohms
        {
            get { return ohms; }
            set
            {
                ohms = value;
                // ohms is stored before CalcTemp runs because the ITS90 path reads the Ohms
                // property, not its argument.
                Temperature = CalcTemp(ohms);
                GetColor();
                RaisePropertyChanged();
                RaisePropertyChanged("OhmsText");
            }
        }

        public string OhmsText
        {
            // f4 keeps four decimals, so 138.50614 shows as "138.5061 Ω".
            get { return ohms.ToString("f4") + " Ω"; }
        }

        private double temperature;

        public double Temperature
        {
            get { return temperature; }
            set
            {
                temperature = value;
                RaisePropertyChanged();
                RaisePropertyChanged("TemperatureText");
            }
        }

        public string TemperatureText
        {
            get
            {
                // A disconnected channel shows "NC" whatever temperature was last computed.
                if (!Connected)
                    return "NC";
                return temperature.ToString("f3") + " °C";
            }
        }

        public Color BackgroundColor = Colors.Transparent;

        public Brush BackgroundBrush
        {
            // A new brush is built from the BackgroundColor field on each read.
            get { return new SolidColorBrush(BackgroundColor); }
        }

        public T12Channel()
        {
            t12Probe = new T12Probe();
        }

        private T12Probe t12Probe { get; set; }

        public T12Probe Probe
        {
            get { return t12Probe; }
            set
            {
                t12Probe = value;
                RaisePropertyChanged();
                RaisePropertyChanged("Label");
            }
        }

        /// <summary>
        /// Only the disconnected case sets a color. A connected channel keeps whatever
        /// BackgroundColor already holds, and the brush change is announced either way.
        /// </summary>
        private void GetColor()
        {
            if (!Connected)
                BackgroundColor = Colors.Transparent;
            RaisePropertyChanged("BackgroundBrush");
        }

        private double CalcTemp(double ohms)
        {
            // Any mode other than ITS90 falls through to the iteration in calcCVD.
            if (t12Probe.TemperatureCalculationMode == CalculationMode.ITS90)
                return calcITS90(ohms);
            return calcCVD(ohms);
        }

        private double calcCVD(double ohms)
        {

            double C = 0;
            double T = 0;
            // C is applied only below R0, so for resistances at or above R0 the C term drops out.
            if (ohms < t12Probe.R0)
            {
                C = t12Probe.C;
            }

            // Solves R/R0 - 1 = T(A + B·T + C·T²(T - 100)) by fixed-point iteration from T = 0 for
            // 15 rounds. Example with R0 = 100, A = 3.9083e-3, B = -5.775e-7 and 138.5 Ω: round
            // one gives 0.385 / 0.0039083 ≈ 98.51. Round two divides by 0.0039083 - 0.0000569 ≈
            // 0.0038514 to give ≈ 99.96, and later rounds settle just under 100.
            for (int i = 0; i < 15; i++)
            {
                T = (ohms - t12Probe.R0) / t12Probe.R0 / (t12Probe.A + t12Probe.B * T + C * T * T * (T - 100));
            }
            return T;
        }


        private double calcITS90(double ohms)
        {
            // The nested initializers fill the objects already held in coeffB0 and coeffA0 rather
            // than replacing them, and RTPW becomes R001.
            ITS90_Math itsMath = new ITS90_Math()
            {
                coeffB0 = { a = t12Probe.A4, b = t12Probe.B4 },
                coeffA0 = { a = t12Probe.A7, b = t12Probe.B7, c = t12Probe.C7 },
                R001 = t12Probe.RTPW
            };

            // Subtracting 273.15 turns the kelvin result into °C, the unit TemperatureText shows.
            return itsMath.CalcTemperature(Ohms) - 273.15;
        }
    }
}
