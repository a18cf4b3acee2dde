/*
 * Turns internal key names (instrument enum members, G2 control modes and LED test keys) into
 * display text. The first GetText call fills Lookup and writes every pair to
 * language\out_strings.txt. Keys that contain "PID" and have no entry of their own are rewritten
 * into readable text. When Controller.Instance.DebugLanguage is on, each result is prefixed to
 * show whether the key was found.
 */
namespace EldeTra.MVVM._Lib
{
    using EldeTra.Core;
    using EldeTra.instruments;
    using EldeTra.MVVM.G2;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;

    public static class StaticLanguage
    {
        #region Fields

        public static Dictionary<string, string> StringLookup = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by enum member names; the default comparer is case-sensitive, so "DewPoint" and
        /// "DEWPOINT" are separate entries.
        /// </summary>
        public static Dictionary<string, string> Lookup = new Dictionary<string, string>();

        #endregion

        #region Methods

        /// <summary>
        /// For example, "FLOWPIDSETPT" has no entry and becomes "Flow PID set", which is returned
        /// unchanged, prefixed with "[LNG??] " in debug mode. An unknown key without "PID" is
        /// likewise returned as itself.
        /// </summary>
        public static string GetText(string key)
        {
            // Fill only runs while the table is empty. If an Add threw partway through, the partly
            // filled table would never be refilled.
            if (Lookup.Count == 0) { Fill(); }

            // PID keys without an entry of their own are rewritten before lookup, so the rewritten
            // text is normally returned as-is, with a debug prefix when debugging is on.
            if (key.Contains("PID") && !Lookup.ContainsKey(key)) { key = ReplaceTextPID(key); }

            string info = string.Empty;
            if (Controller.Instance.DebugLanguage) { info = "[LNG] "; }
            if (Lookup.ContainsKey(key)) { return info + Lookup[key]; }
            // Replaces the "[LNG] " prefix set above only on a miss, so the prefix shows whether
            // the lookup succeeded.
            if (Controller.Instance.DebugLanguage) { info = "[LNG??] "; }

            return info + key;
        }

        /// <summary>
        /// The unit replacements apply one after another and can stack. The PREVIN and SETPT
        /// suffixes return immediately, so only the first of them is applied. Replace is
        /// case-sensitive. For example, "TSHPIDPREVIN" becomes "Fluid Heat PID PREVIN" and then
        /// "Fluid Heat PID actual".
        /// </summary>
        private static string ReplaceTextPID(string key)
        {
            if (key.Contains("FLOWPID"))
            {
                key = key.Replace("FLOWPID", "Flow PID ");
            }
            if (key.Contains("PSPID"))
            {
                key = key.Replace("PSPID", "Sat Pressure PID ");
            }
            if (key.Contains("TSCPID"))
            {
                key = key.Replace("TSCPID", "Fluid Cool PID ");
            }
            if (key.Contains("TSHPID"))
            {
                key = key.Replace("TSHPID", "Fluid Heat PID ");
            }
            if (key.Contains("TEVPID"))
            {
                key = key.Replace("TEVPID", "Exp Valve Temp PID ");
            }
            if (key.Contains("TPPID"))
            {
                key = key.Replace("TPPID", "PreSat Temp PID ");
            }
            if (key.Contains("TTPID"))
            {
                key = key.Replace("TTPID", "Sat Out Temp PID ");
            }
            if (key.Contains("PREVIN"))
            {
                return key.Replace("PREVIN", "actual");
            }
            if (key.Contains("SETPT"))
            {
                return key.Replace("SETPT", "set");
            }
            return key;
        }

        /// <summary>
        /// Add throws on a duplicate key. Because these calls sit outside the try below, such an
        /// exception would reach the GetText caller.
        /// </summary>
        private static void Fill()
        {
            Lookup.Add(InstrumentVirtualKey.AmbientPressure.ToString(), "Ambient Pressure");
            Lookup.Add(InstrumentVirtualKey.DewPoint.ToString(), "Dew Point");
            Lookup.Add(InstrumentVirtualKey.ExternalOhms.ToString(), "External Ohms");
            Lookup.Add(InstrumentVirtualKey.ExternalTemp.ToString(), "External Temp");
            Lookup.Add(InstrumentVirtualKey.Flow.ToString(), "Flow");
            Lookup.Add(InstrumentVirtualKey.FrostPoint.ToString(), "Frost Point");
            Lookup.Add(InstrumentVirtualKey.HeadPressure.ToString(), "Head Pressure");
            Lookup.Add(InstrumentVirtualKey.HeadTemp.ToString(), "Head Temp");
            Lookup.Add(InstrumentVirtualKey.Lampvoltage.ToString(), "Lamp Voltage");
            Lookup.Add(InstrumentVirtualKey.MirrorOhms.ToString(), "Mirror Ohms");
            Lookup.Add(InstrumentVirtualKey.MirrorTemp.ToString(), "Mirror Temp");
            Lookup.Add(InstrumentVirtualKey.PPMv.ToString(), "PPMv");
            Lookup.Add(InstrumentVirtualKey.Photodiode.ToString(), "Photodiode");
            Lookup.Add(InstrumentVirtualKey.PreCoolerTemp.ToString(), "PreCooler Temp");
            Lookup.Add(InstrumentVirtualKey.RH.ToString(), "RH");
            Lookup.Add(InstrumentVirtualKey.RHw.ToString(), "RHw");
            Lookup.Add(InstrumentG2Key.CHAMBERPRESSURE.ToString(), "External Pressure");
            Lookup.Add(InstrumentG2Key.CTRLMODE.ToString(), "Control Mode");
            Lookup.Add(InstrumentG2Key.DEWPOINT.ToString(), "Dewpoint");
            Lookup.Add(InstrumentG2Key.DPSET.ToString(), "Dewpoint [SP]");
            Lookup.Add(InstrumentG2Key.ESDREASON.ToString(), "Error Code");
            Lookup.Add(InstrumentG2Key.EVPOS.ToString(), "Exp Valve Pos");
            Lookup.Add(InstrumentG2Key.EXPANSIONVALVETEMP.ToString(), "Exp Valve Temp");
            Lookup.Add(InstrumentG2Key.FLOWRATE.ToString(), "Flowrate");
            Lookup.Add(InstrumentG2Key.FLOWSET.ToString(), "Flowrate [SP]");
            Lookup.Add(InstrumentG2Key.FPSET.ToString(), "Frostpoint [SP]");
            Lookup.Add(InstrumentG2Key.FROSTPOINT.ToString(), "Frostpoint");
            Lookup.Add(InstrumentG2Key.FVPOS.ToString(), "Flow Valve Pos");
            Lookup.Add(InstrumentG2Key.LEVELPRESAT.ToString(), "Presat Level");
            Lookup.Add(InstrumentG2Key.PRESATTEMP.ToString(), "Presat Temp");
            Lookup.Add(InstrumentG2Key.REFRIGELOW.ToString(), "Refrige Low");
            Lookup.Add(InstrumentG2Key.REGULATEDPRESSURE.ToString(), "Regulated Pressure");
            Lookup.Add(InstrumentG2Key.RH1.ToString(), "Relative Humidity 1");
            Lookup.Add(InstrumentG2Key.RH1SET.ToString(), "Relative Humidity 1 [SP]");
            Lookup.Add(InstrumentG2Key.RH2.ToString(), "Relative Humidity 2");
            Lookup.Add(InstrumentG2Key.RH2SET.ToString(), "Relative Humidity 2 [SP]");
            Lookup.Add(InstrumentG2Key.RH3.ToString(), "Relative Humidity 3");
            Lookup.Add(InstrumentG2Key.RH3SET.ToString(), "Relative Humidity 3 [SP]");
            Lookup.Add(InstrumentG2Key.RUN.ToString(), "Run State");
            Lookup.Add(InstrumentG2Key.SATFLUIDTEMP.ToString(), "Saturator Temp");
            Lookup.Add(InstrumentG2Key.SATOUTTUBETEMP.ToString(), "Sat Out Temp");
            Lookup.Add(InstrumentG2Key.SATPRESSURE.ToString(), "Saturator Pressure");
            Lookup.Add(InstrumentG2Key.TEMP1.ToString(), "Temperature 1");
            Lookup.Add(InstrumentG2Key.TEMP2.ToString(), "Temperature 2");
            Lookup.Add(InstrumentG2Key.TEMP3.ToString(), "Temperature 3");
            Lookup.Add(InstrumentG2Key.TSSET.ToString(), "Saturator Temp [SP]");
            Lookup.Add(MG2Reader.G2ControlModes.ControlModeDP.ToString(), "Dewpoint");
            Lookup.Add(MG2Reader.G2ControlModes.ControlModeFP.ToString(), "Frostpoint");
            Lookup.Add(MG2Reader.G2ControlModes.ControlModeRH1.ToString(), "RH 1");
            Lookup.Add(MG2Reader.G2ControlModes.ControlModeRH2.ToString(), "RH 2");
            Lookup.Add(MG2Reader.G2ControlModes.ControlModeRH3.ToString(), "RH 3");
            Lookup.Add(Instrument473LEDTestKey.ILED.ToString(), "LED current");
            Lookup.Add(Instrument473LEDTestKey.VPD.ToString(), "Photodiode");
            Lookup.Add(Instrument473LEDTestKey.TLED.ToString(), "LED Temperature");
            Lookup.Add(Instrument473LEDTestKey.LEDHTRPIDON.ToString(), "LED Heater On/Off");
            Lookup.Add(Instrument473LEDTestKey.LEDHTRPIDSETPT.ToString(), "LED Heater Temp");
            Lookup.Add(Instrument473LEDTestKey.TPD.ToString(), "PD Temperature");
            Lookup.Add(Instrument473LEDTestKey.PDHTRPIDON.ToString(), "PD Heater On/Off");
            Lookup.Add(Instrument473LEDTestKey.PDHTRPIDSETPT.ToString(), "PD Heater Temp");

            try
            {
                // The relative path resolves against the current working directory, not the
                // startup folder, and any existing file is overwritten. If the write fails, only a
                // message is shown, and the lookup table stays filled and usable.
                StreamWriter sw = new StreamWriter(@"language\out_strings.txt");
                foreach (KeyValuePair<string, string> str in Lookup)
                {
                    sw.WriteLine(str.Key + "=" + str.Value);
                }
                sw.Flush();
                sw.Close();
            }
            catch (Exception ex)
            {
                ShowFillError(ex);
            }
        }

        /// <summary>
        /// Shows the exception text in a message box with a stop icon; Fill calls it only when the
        /// export file can't be written.
        /// </summary>
        private static void ShowFillError(Exception ex)
        {
            MessageBox.Show("Exception in StaticLanguage.Fill" + Environment.NewLine + ex.Message, "StaticLanguage - Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        #endregion
    }

}
