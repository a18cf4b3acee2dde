/*
 * Exposes the temperature set point to scripting as a keyed SetPoint object bound to its reader.
 * Get and Set both hold the reader's serial port lock, parse the key back into a Fluke7011Key and
 * read or write the reader's TemperatureSetPt. Set also sends the new value to the bath through
 * ExecuteCommand.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.Fluke7011
{
    public partial class MFluke7011Reader
    {
        public enum Fluke7011Commands
        {
            SetTemperature = 0,
        }

        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            // Adds one entry to SetPoints, keyed and named by the SetPtTemperature enum name, so
            // the key parses back to that member in Get and Set.
            SetPoints.Add(Fluke7011Key.SetPtTemperature.ToString(), new SetPoint(Fluke7011Key.SetPtTemperature.ToString(), this));
        }

        public class SetPoint : MBasicInstrumentReader.AbstractSetPoint
        {
            MFluke7011Reader _reader;

            public SetPoint(string key, MFluke7011Reader reader) : base(key)
            {
                _reader = reader;
            }

            public override double Get()
            {
                // Returned unchanged when the key does not parse to SetPtTemperature.
                double value = -999.999d;
                _reader.SerialPort.Lock("SetPoint.Get");
                try
                {
                    Fluke7011Key instrumentKey;
                    if (Enum.TryParse(Key, out instrumentKey) && instrumentKey == Fluke7011Key.SetPtTemperature)
                    {
                        value = _reader.TemperatureSetPt;
                    }
                }
                catch (Exception ex)
                {
                }
                // Unlock follows the try/catch, so the lock is released even when the read throws.
                _reader.SerialPort.Unlock("SetPoint.Get");
                return value;
            }

            public override bool Set(double value)
            {
                string msg = "";
                // Any error text from the full overload is discarded here.
                return Set(value, ref msg);
            }

            public override bool Set(double value, ref string error)
            {
                bool success = true;
                _reader.SerialPort.Lock("SetPoint.Set");
                try
                {
                    Fluke7011Key instrumentKey;
                    if (Enum.TryParse(Key, out instrumentKey))
                    {
                        // A key that parses to another Fluke7011Key member returns false. The
                        // assignment must come before ExecuteCommand, which formats
                        // TemperatureSetPt into the command it sends.
                        if (instrumentKey == Fluke7011Key.SetPtTemperature)
                        {
                            _reader.TemperatureSetPt = value;
                            _reader.ExecuteCommand(MFluke7011Reader.Fluke7011Commands.SetTemperature);
                        }
                        else
                            success = false;
                    }
                }
                catch (Exception ex)
                {
                }
                _reader.SerialPort.Unlock("SetPoint.Set");
                return success;
            }
        }
    }
}
