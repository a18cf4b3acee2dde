/*
 * Backs a temperature-control panel for an instrument reached through an MBasicInstrumentReader.
 * Each NewValues event from the reader's data refreshes the display strings and recomputes a
 * partial pressure from the MirrorTemp channel with one of two polynomials chosen by GasType. It
 * then stores that pressure's share of HeadPressure in the Purity channel the constructor created,
 * and re-reads both control modes from the device. Command methods send text commands over the
 * reader's serial port and then call checkControlModes, so the two mode flags follow what the
 * device reports rather than what was sent.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Gecko.Lib;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Settings;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using System.Globalization;

namespace EldeTra.MVVM.TempControl
{
    public class VMTempControl : ObservableClass
    {
        private MBasicInstrumentReader _reader;
        /// <summary>
        /// Public field, not a property: changing it raises no notification, and the labels update
        /// only on the next NewValues event.
        /// </summary>
        public GasTypes GasType = GasTypes.DRAVEVIO;

        public enum GasTypes
        {
            DRAVEVIO,
            GALROTEC
        }

        string _sendText;
        public string SendText
        {
            get
            {
                return _sendText;
            }
            set
            {
                _sendText = value;
                RaisePropertyChanged("SendText");
            }
        }

        string _responseText;
        public string ResponseText
        {
            get
            {
                return _responseText;
            }
            set
            {
                _responseText = value;
                RaisePropertyChanged("ResponseText");
            }
        }

        double _setPoint;
        public double SetPoint
        {
            get
            {
                return _setPoint;
            }
            set
            {
                _setPoint = value;
                RaisePropertyChanged("SetPoint");
                // SetPointString is derived from SetPoint, so its change is announced here too.
                RaisePropertyChanged("SetPointString");
            }
        }

        public string SetPointString
        {
            get
            {
                // Two decimals in the current culture, e.g. 10 shows as "10.00"; AddToSetpoint
                // formats the value for the device separately with en-US.
                return SetPoint.ToString("f2");
            }
        }

        bool _mirrorcontrolmode;
        public bool IsMirrorControlMode
        {
            get
            {
                return _mirrorcontrolmode;
            }
            set
            {
                _mirrorcontrolmode = value;
                RaisePropertyChanged("IsMirrorControlMode");
                // The colour is derived from the flag, so bindings are told to re-read it.
                RaisePropertyChanged("MirrorTempColor");
            }
        }

        public Brush MirrorTempColor
        {
            get
            {
                if (IsMirrorControlMode)
                {
                    return Brushes.Green;
                }
                else
                {
                    return Brushes.Red;
                }
            }
        }

        bool _dewfrostcontrolmode;
        public bool IsDewFrostControlMode
        {
            get
            {
                return _dewfrostcontrolmode;
            }
            set
            {
                _dewfrostcontrolmode = value;
                RaisePropertyChanged("IsDewFrostControlMode");
                RaisePropertyChanged("DewFrostTempColor");
            }
        }

        public Brush DewFrostTempColor
        {
            get
            {
                if (IsDewFrostControlMode)
                {
                    return Brushes.Green;
                }
                else
                {
                    return Brushes.Red;
                }
            }
        }

        public string FrostpointText
        {
            get
            {
                // Reads the channel in the user unit, rounds it to the configured number of
                // significant digits and appends that channel's user unit text.
                return MathAndNumbers.FormatDouble(_reader.Data.GetValueInUnitUser("MirrorTemp"), MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsActual) + " " + _reader.Data.GetStringUnitUser("MirrorTemp");
            }
        }

        public string PressureText
        {
            get
            {
                // Treats the SI value as pascals: 101325 / 1000 = 101.325, rounded to one decimal
                // gives "101.3 kPa".
                return Math.Round(_reader.Data.GetValueInUnitSI("HeadPressure") / 1000, 1) + " kPa";
            }
        }

        public string PhotodiodeText
        {
            get
            {
                return MathAndNumbers.FormatDouble(_reader.Data.GetValueInUnitUser("Photodiode"), MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsActual) + " V";
            }
        }

        public string NovecText
        {
            get
            {
                // No decimals for the pressure and two for the percentage, e.g. 33160 and 33.16
                // give "33160 Pa | 33.16%".
                return NovecP.ToString("f0") + " Pa | " + NovecPct.ToString("f2") + "%";
            }
        }

        public string NovecTextP
        {
            get
            {
                return NovecP.ToString("f0") + " Pa";
            }
        }

        public string NovecTextPct
        {
            get
            {
                return NovecPct.ToString("f2") + "%";
            }
        }


        public string NovecLabel
        {
            get
            {
                if (GasType == GasTypes.DRAVEVIO)
                    return "DRAVEVIO L-21058";
                if (GasType == GasTypes.GALROTEC)
                    return "GALROTEC L-21609";

                // Returned for any GasType value outside the two members.
                return "no label";
            }
        }

        public string NovecLabelP
        {
            get
            {
                return NovecLabel + " p";
            }
        }

        public string NovecLabelPct
        {
            get
            {
                return NovecLabel + " %";
            }
        }

        /// <summary>
        /// Written only by Data_NewValues; both are 0 until the first update.
        /// </summary>
        double NovecP;
        double NovecPct;

        public VMTempControl(MBasicInstrumentReader mBasicInstrumentReader)
        {
            // Set before _reader is assigned; this order works because the setter only raises
            // notifications.
            SetPoint = 10;
            _reader = mBasicInstrumentReader;
            _reader.Data.NewValues += Data_NewValues;
            // Adds the Purity channel to the reader's data so Data_NewValues has a target to
            // write; the seeded value gives the channel a reading before the first update.
            _reader.Data.Channels.Add(new MBasicInstrumentChannel("Purity", new OwnerInfo(_reader), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false, "",1));
            _reader.Data.SetValueInUnitSI("Purity", 5.123);
        }

        private void _reader_EvtDataUpdateComplete()
        {
        }

        private void Data_NewValues(object sender, EventArgs args)
        {
            Console.WriteLine("newvalues");
            RaisePropertyChanged("FrostpointText");
            RaisePropertyChanged("PressureText");
            RaisePropertyChanged("PhotodiodeText");

            // Both inputs are taken in SI units, and the polynomials below are evaluated directly
            // on Tk.
            double Tk = _reader.Data.GetValueInUnitSI("MirrorTemp");
            double Pat = _reader.Data.GetValueInUnitSI("HeadPressure");

            if (GasType == GasTypes.DRAVEVIO)
            {
                // Formel aus DRAVEVIO-Anweisung L-21058 für Novec4710
                NovecP = 0.3316 + 1.562E-2 * Tk
                    + 2.9530E-4 * Math.Pow(Tk, 2) + 2.5150E-6 * Math.Pow(Tk, 3)
                    + 7.9510E-9 * Math.Pow(Tk, 4) + 2.5890E-11 * Math.Pow(Tk, 5);
                // The DRAVEVIO polynomial result is scaled by 100000; at Tk = 0 it gives 0.3316 ×
                // 100000 = 33160.
                NovecP *= 100000;
            }
            else if (GasType == GasTypes.GALROTEC)
            {
                // Formel für den Partialdruck Novec4710 / dp Galrotec 
                NovecP = 0.0011 * Math.Pow(Tk, 4) + 0.43465E0 * Math.Pow(Tk, 3) + 72.11256E0 * Math.Pow(Tk, 2) + 4.87365E3 * Tk + 1.22855E5;
            }

            // For GALROTEC, Tk = 0 gives 122855 directly; with Pat = 100000 that is 122.855 %,
            // against 33.16 % for DRAVEVIO. A Pat of 0 yields Infinity, or NaN when NovecP is also
            // 0.
            NovecPct = (NovecP / Pat) * 100;
            _reader.Data.SetValueInUnitSI("Purity", NovecPct);

            RaisePropertyChanged("NovecLabel");
            RaisePropertyChanged("NovecLabelP");
            RaisePropertyChanged("NovecLabelPct");
            RaisePropertyChanged("NovecText");
            RaisePropertyChanged("NovecTextP");
            RaisePropertyChanged("NovecTextPct");

            // Makes two more serial round trips on every update; ThrowException mode lets a failed
            // query leave this handler as an exception.
            checkControlModes();
        }

        public void AddToSetpoint(double d)
        {
            SetPoint += d;
            // en-US formatting keeps a dot as the decimal separator, so 10.5 is sent as
            // "mirrortemppid.setpt=10.5" even under a culture that writes 10,5.
            _reader.WriteToSerialPort("mirrortemppid.setpt=" + SetPoint.ToString(CultureInfo.CreateSpecificCulture("en-US")));
        }

        internal void WriteToCOM(string p)
        {
            // Sends arbitrary text with the configured terminators and shows the reply in
            // ResponseText for the view.
            ResponseText = _reader.SerialPort.WriteAndRead(p, _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive, 3, 0, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
        }

        internal void SwitchMirrorTempControlMode()
        {
            int onoff;
            try
            {
                // Reads the current state first and writes the opposite: a reply of 1 means on and
                // any other number means off. A non-numeric reply throws in Convert.ToInt32 and is
                // caught below, leaving the device untouched.
                onoff = Convert.ToInt32(_reader.SerialPort.WriteAndRead("tempcontrol?", _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException));
                if (onoff == 1)
                {
                    _reader.WriteToSerialPort("tempcontrol=0");
                    IsMirrorControlMode = false;
                }
                else
                {
                    _reader.WriteToSerialPort("tempcontrol=1");
                    // The setpoint is resent when enabling, so the device starts from the value
                    // shown in the view.
                    _reader.WriteToSerialPort("mirrortemppid.setpt=" + SetPoint.ToString(CultureInfo.CreateSpecificCulture("en-US")));
                    IsMirrorControlMode = true;
                }
            }
            catch (Exception ex)
            {
            }
            // Re-reads the device so the flags show its real state even when the toggle failed.
            checkControlModes();
        }

        internal void SwitchDewFrostControlMode()
        {
            int onoff;
            try
            {
                // Same toggle rule as the mirror mode, where 1 switches off and any other number
                // switches on; no setpoint is sent here.
                onoff = Convert.ToInt32(_reader.SerialPort.WriteAndRead("control?", _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException));
                if (onoff == 1)
                {
                    _reader.WriteToSerialPort("control=0");
                    IsDewFrostControlMode = false;
                }
                else
                {
                    _reader.WriteToSerialPort("control=1");
                    IsDewFrostControlMode = true;
                }
            }
            catch (Exception ex)
            {
            }
            checkControlModes();
        }

        internal void checkControlModes()
        {
            int onoff;
            // Each query sets its flag from the reply, which in turn updates the matching colour
            // brush.
            onoff = Convert.ToInt32(_reader.SerialPort.WriteAndRead("tempcontrol?", _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException));
            if (onoff == 1)
            {
                IsMirrorControlMode = true;
            }
            else
            {
                IsMirrorControlMode = false;
            }
            onoff = Convert.ToInt32(_reader.SerialPort.WriteAndRead("control?", _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException));
            if (onoff == 1)
            {
                IsDewFrostControlMode = true;
            }
            else
            {
                IsDewFrostControlMode = false;
            }
        }

        internal void SwitchGasType()
        {
            // Flips between the two gas types; nothing is raised here, so the labels and the
            // computed percentage change on the next NewValues event.
            if (GasType == GasTypes.DRAVEVIO)
            {
                GasType = GasTypes.GALROTEC;
            }
            else
            {
                GasType = GasTypes.DRAVEVIO;
            }
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
